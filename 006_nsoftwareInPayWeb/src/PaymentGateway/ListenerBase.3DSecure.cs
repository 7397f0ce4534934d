// Split from ListenerBase.cs (the FTP data channel stays there): the 3-D Secure response parsers CardRangeResponseParser,
// CardRange and SignedInfoWriter. Out of the build with ThreeDSecureClient, the engine they serve, which nothing calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PaymentGateway
{
	#region class CardRangeResponseParser

	internal sealed class CardRangeResponseParser : XmlDocument
	{
	    private ThreeDSecureClient client = null;
	    private String currentValue = "";
	    private String beginCard = "";
	    private String endCard = "";
	    private String action = "";

	    internal bool SawCardRangeElement = false;
	    internal bool SawResponse = false;
	    internal bool SawIReq = false;
	    internal bool ExtensionSeen = false;

	    public CardRangeResponseParser(Object context) : base(null, context)
		{
	        Reset();
	    }

	    internal void Reset()
	    {
	        client = null;
	        SawResponse = SawCardRangeElement = ExtensionSeen = false;
	        currentValue = beginCard = endCard = action = "";
	    }

	    internal int ResetStateReturnZero()
	    {
	        Reset();
	        return 0;
	    }

		internal bool IsExtensionSeen()
		{
	        return ExtensionSeen;
		}

		internal void SetContext(ThreeDSecureClient context)
		{ client = context; }

		public override void SetCurrentValue(String value)
		{
	        currentValue = value;
		}

		public override void TrackElementStart(String namespaceUri, String name, String qualifiedName, bool isEmpty)
		{
	        if (name.Equals("CR"))
				SawCardRangeElement = true;
			else if (name.Equals("CRRes"))
			{
	            SawResponse = true;
	            SawIReq = false;
	        }
			else if (name.Equals("IReq"))
				SawIReq = true;
		}

		public override void ValidateElementEnd(String namespaceUri, String name, String qualifiedName, bool isEmpty)
		{
	        if (client == null)
				return;

			if (name.Equals("begin"))
	        {
	            if (((LicenseChecker)this).dt(currentValue) < 13)
					throw new EngineException(540, "Invalid value for begin card range in CRRes (Less than 13 characters)");
				if (((LicenseChecker)this).dt(currentValue) > 19)
					throw new EngineException(540, "Invalid value for begin card range in CRRes (Exceeds 19 characters)");
				if (!IsDigitsOnly(currentValue))
					throw new EngineException(540, "Invalid value for begin card range in CRRes");

				beginCard = currentValue;
			}
	        else if (name.Equals("end"))
	        {
				if (((LicenseChecker)this).dt(currentValue) < 13)
					throw new EngineException(540, "Invalid value for end card range in CRRes (Less than 13 characters)");

				if (((LicenseChecker)this).dt(currentValue) > 19)
					throw new EngineException(540, "Invalid value for end card range in CRRes (Exceeds 19 characters)");

			    if (!IsDigitsOnly(currentValue))
					throw new EngineException(540, "Invalid value for end card range in CRRes");

				endCard = currentValue;
			}
	        else if (name.Equals("action"))
	        {
	            if (e(currentValue, "A") != 0 && e(currentValue, "D") != 0)
					throw new EngineException(540, "Invalid value for action in CRRes");

				action = currentValue;
			}
	        else if (name.Equals("CR"))
	        {
	            if (((LicenseChecker)this).dt(beginCard) == 0)
					throw new EngineException(538, "Begin card range missing from CRRes");

				if (((LicenseChecker)this).dt(endCard) == 0)
					throw new EngineException(538, "End card range missing from CRRes");

				if (((LicenseChecker)this).dt(action) == 0)
					throw new EngineException(538, "Action missing from CRRes");

				if (((LicenseChecker)this).dt(beginCard) != ((LicenseChecker)this).dt(endCard))
					throw new EngineException(540, "Invalid value for card range in CRRes (begin and end not same length)");

				client.Messages.Add(new CardRange(beginCard, endCard, action));
	            client.FireCardRange(beginCard, endCard, action);

	            SawCardRangeElement = false;

	            currentValue = beginCard = endCard = action = "";
	        }
	        else if (name.Equals("extension"))
	            ExtensionSeen = true;
	        else if (name.Equals("CRRes")) //field name is "CRRes"
	        {
	            SawResponse = false;
	        }
	        else if (SawCardRangeElement)
	        {
	            TextBuilder message = new TextBuilder();
	            message.p("Response contains an undefined element (");
	            message.e(name);
	            message.e(")");
				throw new EngineException(539, message.q());
	        }
			else if (SawResponse)
				if ((!name.Equals("serialNumber")) && (!name.Equals("version")) && (!name.Equals("CR")) && !SawIReq)
				{
				    TextBuilder message = new TextBuilder();
				    message.p("Response contains an undefined element (");
				    message.e(name);
				    message.e(")");
					throw new EngineException(539, message.q());
				}
		}

		public bool IsDigitsOnly(String value)
		{
	        TextBuilder text = new TextBuilder();
	        text.p(value);

			for (int index = 0; index < text.C(); index++)
				if ((text.lC(index) < '0') || (text.lC(index) > '9'))
					return false;

			return true;
		}
	}
	#endregion


	#region class CardRange

	internal sealed class CardRange : CloneableBase
	{
		private String beginCard, endCard, action;
		public CardRange() : this("", "", "")
		{
		}

		protected internal CardRange(String beginCard, String endCard, String action)
		{
	        this.beginCard = beginCard;
	        this.endCard = endCard;
	        this.action = action;
		}

		public String GetBeginCard(){return beginCard;} public String GetEndCard(){return endCard;} public String GetAction(){return action;}
	}
	#endregion


	#region class SignedInfoWriter

	internal sealed class SignedInfoWriter : XmlDocument
	{
	    private bool inSignedInfo;
	    internal TextBuilder SignedInfoBuffer = new TextBuilder();
	    public SignedInfoWriter(Object owner, Object context) : base(owner, context){}
	    public void Reset(){inSignedInfo = false; SignedInfoBuffer.X(); dh();}
		public override void WriteStart(String namespaceUri, String name, String qualifiedName, bool isEmpty)
	    {
	        int index;
	        if (((LicenseChecker)this).t(name, "SignedInfo") == 0)
	        {
	            SignedInfoBuffer.X();
	            SignedInfoBuffer.e("<SignedInfo xmlns=\"");
	            SignedInfoBuffer.e(namespaceUri);
	            SignedInfoBuffer.e("\">");
	            inSignedInfo = true;
	        }
	        else
	        {
	            if (!inSignedInfo)
	                return;
	            SignedInfoBuffer.e("<");
	            SignedInfoBuffer.e(name);
	            for (index = 0; index < GetAttributeCount(); index++)
	            {
	                SignedInfoBuffer.e(" ");
	                SignedInfoBuffer.e(GetAttributeName(index));
	                SignedInfoBuffer.e("=\"");
	                SignedInfoBuffer.e(GetAttributeValue(index));
	                SignedInfoBuffer.e("\"");
	            }
	            SignedInfoBuffer.e(">");
	        }
	    }
	    protected internal int GetAttributeCount(){return dn().C();} protected internal String GetAttributeName(int index){return ((XmlAttributeItem) dn().Z(index)).Mj();}
	    protected internal String GetAttributeValue(int index){return ((XmlAttributeItem) dn().Z(index)).MZ();}
	    public override void WriteEnd(String namespaceUri, String name, String qualifiedName, bool isEmpty)
	    {
	        if (!inSignedInfo)
	            return;
	        SignedInfoBuffer.e("</");
	        SignedInfoBuffer.e(name);
	        SignedInfoBuffer.e(">");
	        if (((LicenseChecker)this).t(name, "SignedInfo") == 0)
	        {
	            inSignedInfo = false;
	        }
	    }
		public override void WriteText(String text)
	    {this.WriteChars(text, text.Length);}
	    public long WriteChars(String text, int length){if (!inSignedInfo)return 0L;SignedInfoBuffer.d(text, length);return 0L;}
		public override void WriteRaw(String text)
	    {
	        if (!inSignedInfo)
				return;
			SignedInfoBuffer.e(text);
		}

		public static int EscapeXml(TextBuilder text)
	    {
	        Char c;
	        TextBuilder escaped = new TextBuilder();
	        for (int index = 0; index < text.C(); index++)
	        {
	            c = text.lC(index);
	            if (!(c <= '~' && c >= ' '))
	            {
	                escaped.e("&#");
	                escaped.y((int) c);
	                escaped.e(";");
	            }
	            else
	            {
	                switch (c)
	                {
	                    case '<':
	                        escaped.e("&lt;");
	                        break;
	                    case '>':
	                        escaped.e("&gt;");
	                        break;
	                    case '\'':
	                        escaped.e("&apos;");
	                        break;
	                    case '"':
	                        escaped.e("&quot;");
	                        break;
	                    case '&':
	                        escaped.e("&amp;");
	                        break;
	                    default:
	                        escaped.I(c);
	                        break;
	                }
	            }
	        }
	        return text.p(escaped.q());
	    }
	}
	#endregion
}
