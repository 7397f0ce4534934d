/*
 * Keeps the values of a payment request: nineteen text fields and two byte payloads, each held in
 * its own TextBuilder, plus two integer settings and three flags. Each Find* or Append* method
 * writes one value into its builder, and the matching Read*, Get* or Is* method reads it back. The
 * constructor and Initialize reset everything to the same defaults by calling the class's own
 * setters in a fixed order. Clone gives a shallow copy, so the copy and the original share the
 * same builders.
 */
using System;

namespace PaymentGateway
{
    /// <summary>
    /// Implements ICloneable only through the shallow Clone at the end of the class.
    /// </summary>
    internal sealed class RequestTemplate : System.ICloneable
    {
        /// <summary>
        /// These 21 builders are created by field initializers, which run before the constructor
        /// body, so they all exist when the constructor calls Initialize; payload and rawPayload
        /// receive bytes and all the others receive strings.
        /// </summary>
        TextBuilder names = new TextBuilder(), titles = new TextBuilder(), urls = new TextBuilder(), tags = new TextBuilder(), labels = new TextBuilder(), notes = new TextBuilder(), owners = new TextBuilder(),
            emails = new TextBuilder(), comments = new TextBuilder(), sessions = new TextBuilder(), tokens = new TextBuilder(), roles = new TextBuilder(), paths = new TextBuilder(), hosts = new TextBuilder(),
            ports = new TextBuilder(), scopes = new TextBuilder(), keys = new TextBuilder(), payload = new TextBuilder(), rawPayload = new TextBuilder(), headers = new TextBuilder(), cookies = new TextBuilder();

        /// <summary>
        /// Plain integers with no range checks; Initialize sets maxRetries to 1 and bufferSize to
        /// 0.
        /// </summary>
        int maxRetries, bufferSize;

        /// <summary>
        /// Defaults are enabled and verbose on, strict off, both here and in Initialize.
        /// </summary>
        bool enabled, verbose, strict;

        public RequestTemplate()
        {
            // These three assignments give the same values that Initialize sets again just below.
            enabled = true;
            verbose = true;
            strict = false;
            this.Initialize();
        }

        /// <summary>
        /// Each Find* method passes its string straight to the matching builder's Set and returns
        /// that call's int unchanged; there is no null or empty check at this level.
        /// </summary>
        public int FindHeaderIndex(string value)
        {
            return headers.Set(value);
        }

        public int FindCookieIndex(string value)
        {
            return this.cookies.Set(value);
        }

        public int FindNameIndex(string value)
        {
            return this.names.Set(value);
        }

        public int FindTitleIndex(string value)
        {
            return this.titles.Set(value);
        }

        public int FindUrlIndex(string value)
        {
            return this.urls.Set(value);
        }

        public int FindTagIndex(string value)
        {
            return this.tags.Set(value);
        }

        public int FindLabelIndex(string value)
        {
            return this.labels.Set(value);
        }

        public int FindNoteIndex(string value)
        {
            return this.notes.Set(value);
        }

        public int FindOwnerIndex(string value)
        {
            return this.owners.Set(value);
        }

        public int FindEmailIndex(string value)
        {
            return this.emails.Set(value);
        }

        public int FindCommentIndex(string value)
        {
            return this.comments.Set(value);
        }

        public int FindSessionIndex(string value)
        {
            return this.sessions.Set(value);
        }

        /// <summary>
        /// Stores any int, zero and negatives included, and always returns 0, so callers cannot
        /// detect a rejected value.
        /// </summary>
        public int SetMaxRetries(int value)
        {
            maxRetries = value;
            return 0;
        }

        public int FindTokenIndex(string value)
        {
            return this.tokens.Set(value);
        }

        /// <summary>
        /// Same pattern as SetMaxRetries: no validation, and the return value is always 0.
        /// </summary>
        public int SetBufferSize(int value)
        {
            bufferSize = value;
            return 0;
        }

        public int FindRoleIndex(string value)
        {
            return this.roles.Set(value);
        }

        public int FindPathIndex(string value)
        {
            return this.paths.Set(value);
        }

        public int FindHostIndex(string value)
        {
            return this.hosts.Set(value);
        }

        public int FindPortIndex(string value)
        {
            return this.ports.Set(value);
        }

        public int FindScopeIndex(string value)
        {
            return this.scopes.Set(value);
        }

        public int FindKeyIndex(string value)
        {
            return this.keys.Set(value);
        }

        /// <summary>
        /// The three flag setters overwrite their field and always return 0.
        /// </summary>
        public int SetEnabled(bool value)
        {
            enabled = value;
            return 0;
        }

        public int SetVerbose(bool value)
        {
            verbose = value;
            return 0;
        }

        public int SetStrict(bool value)
        {
            strict = value;
            return 0;
        }

        /// <summary>
        /// Passes the whole array to the payload builder's SetBytes and returns its result.
        /// </summary>
        public int AppendPayload(byte[] data)
        {
            return this.payload.SetBytes(data);
        }

        /// <summary>
        /// Range form: the bounds of offset and count are checked only as far as
        /// ByteArrayCopier.CopyRange checks them, and its result goes to SetBytes.
        /// </summary>
        public int AppendPayloadRange(byte[] data, int offset, int count)
        {
            return this.payload.SetBytes(ByteArrayCopier.CopyRange(data, offset, count));
        }

        /// <summary>
        /// Same as AppendPayload but writes to the separate rawPayload builder, so the two byte
        /// streams never mix.
        /// </summary>
        public int AppendRawPayload(byte[] data)
        {
            return rawPayload.SetBytes(data);
        }

        public int AppendRawPayloadRange(byte[] data, int offset, int count)
        {
            return rawPayload.SetBytes(ByteArrayCopier.CopyRange(data, offset, count));
        }

        /// <summary>
        /// Each text Read* method returns its builder's string result, without reading any other
        /// field.
        /// </summary>
        public string ReadHeaders()
        {
            return headers.q();
        }

        public string ReadCookies()
        {
            return this.cookies.q();
        }

        public string ReadNames()
        {
            return this.names.q();
        }

        public string ReadTitles()
        {
            return this.titles.q();
        }

        /// <summary>
        /// Returns whatever GetBytes gives for the payload builder.
        /// </summary>
        public byte[] ReadPayload()
        {
            return this.payload.GetBytes();
        }

        public string ReadUrls()
        {
            return this.urls.q();
        }

        public string ReadTags()
        {
            return this.tags.q();
        }

        public string ReadLabels()
        {
            return this.labels.q();
        }

        public string ReadNotes()
        {
            return this.notes.q();
        }

        public string ReadOwners()
        {
            return this.owners.q();
        }

        public string ReadEmails()
        {
            return this.emails.q();
        }

        public string ReadComments()
        {
            return this.comments.q();
        }

        public byte[] ReadRawPayload()
        {
            return rawPayload.GetBytes();
        }

        public string ReadSessions()
        {
            return this.sessions.q();
        }

        /// <summary>
        /// Returns the stored value, which is 1 after Initialize unless SetMaxRetries has been
        /// called since.
        /// </summary>
        public int GetMaxRetries()
        {
            return maxRetries;
        }

        public string ReadTokens()
        {
            return this.tokens.q();
        }

        public int GetBufferSize()
        {
            return bufferSize;
        }

        public string ReadRoles()
        {
            return this.roles.q();
        }

        public string ReadPaths()
        {
            return this.paths.q();
        }

        public string ReadHosts()
        {
            return this.hosts.q();
        }

        public string ReadPorts()
        {
            return this.ports.q();
        }

        public string ReadScopes()
        {
            return this.scopes.q();
        }

        public string ReadKeys()
        {
            return this.keys.q();
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public bool IsVerbose()
        {
            return verbose;
        }

        public bool IsStrict()
        {
            return strict;
        }

        /// <summary>
        /// Reports Length() of the payload builder; GetRawPayloadCount does the same for
        /// rawPayload.
        /// </summary>
        public int GetPayloadCount()
        {
            return this.payload.Length();
        }

        public int GetRawPayloadCount()
        {
            return rawPayload.Length();
        }

        /// <summary>
        /// Ignores all state and always returns null.
        /// </summary>
        public string ReadNothing()
        {
            return null;
        }

        /// <summary>
        /// Public, so it can be called again to reset an existing instance; it runs the setters in
        /// the same order as the fields are declared, giving every text field an empty string, and
        /// it always returns 0.
        /// </summary>
        public int Initialize()
        {
            this.FindHeaderIndex("");
            this.FindCookieIndex("");
            this.FindNameIndex("");
            this.FindTitleIndex("");
            this.FindUrlIndex("");
            this.FindTagIndex("");
            this.FindLabelIndex("");
            this.FindNoteIndex("");
            this.FindOwnerIndex("");
            this.FindEmailIndex("");
            this.FindCommentIndex("");
            this.FindSessionIndex("");
            this.SetMaxRetries(1);
            this.FindTokenIndex("");
            this.SetBufferSize(0);
            this.FindRoleIndex("");
            this.FindPathIndex("");
            this.FindHostIndex("");
            this.FindPortIndex("");
            this.FindScopeIndex("");
            this.FindKeyIndex("");
            this.SetEnabled(true);
            this.SetVerbose(true);
            this.SetStrict(false);

            // The two byte builders are reset through X() rather than through a string Set.
            this.payload.X();
            this.rawPayload.X();

            return 0;
        }

        /// <summary>
        /// MemberwiseClone copies the ints and bools by value but copies only the references to all
        /// 21 builders, so a Find* or Append* call on the clone changes what the original's Read*
        /// methods return.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
