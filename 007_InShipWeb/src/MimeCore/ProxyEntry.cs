/*
 * Holds one proxy's settings (host, port, credentials, mode and an enabled flag) and keeps an
 * authorization header in step with the credentials. Each credential setter calls
 * UpdateAuthHeader, so the header always reflects the current user name, password and scheme. The
 * static helpers read the current user's Windows Internet Settings through RegistryReader, which
 * turns any read failure into an empty string.
 */
using System;
using Microsoft.Win32;

namespace MimeCore
{
internal sealed class ProxyEntry : MimeEntity
{
    public string AuthHeader = "";
    private string password = "";
    private int port = (int)80;
    private string host = "";
    private int proxyMode;
    private string userName = "";
    /// <summary>
    /// Read and written through GetState and SetState; it starts at 0, the only scheme for which
    /// UpdateAuthHeader builds a header.
    /// </summary>
    private int authScheme;
    private bool enabled;

    public ProxyEntry()
    {
    }/* End Constructor */

    public ProxyEntry(string host, int port)
        : this(host,port,"","",0,false)
    {
    }/* End Constructor */

    public ProxyEntry(string host, int port, string user, string password)
        : this(host,port,user,password,0,false)
    {
    }/* End Constructor */

    public ProxyEntry(string host, int port, string user, string password, int proxyMode, bool enabled)
    {
        // The password is set before the user name, so its header update sees an empty user name
        // and clears the header; SetUserName then builds it once both are present.
        this.SetHost(host);
        this.SetPassword(password);
        this.SetPort(port);
        this.SetProxyMode(proxyMode);
        this.SetUserName(user);
        this.SetEnabled(enabled);
    }/* End Constructor */

    public int GetState()
    {
        return authScheme;
    }/* End Function */
    public string GetAuthHeader()
    {
        return this.AuthHeader;
    }/* End Function */

    public string GetPassword()
    {
        return this.password;
    }/* End Function */

    public int GetPort()
    {
        return port;
    }/* End Function */

    public string GetHost()
    {
        return this.host;
    }/* End Function */

    public int GetProxyMode()
    {
        return proxyMode;
    }/* End Function */

    public int GetEffectiveMode(bool useDefault)
    {
        // Mode 0 stands for 3 only when the caller asks for the default; any other stored mode is
        // returned unchanged.
        if (proxyMode == 0 && useDefault)
        {
            return 3;
        }
        return proxyMode;
    }/* End Function */

    public string GetUserName()
    {
        return this.userName;
    }/* End Function */

    public bool IsEnabled()
    {
        return enabled;
    }/* End Function */

    public void SetState(int state)
    {
        // Switching to a different scheme drops the header, and scheme 3 also wipes the
        // credentials; setting the same scheme again keeps both.
        if (authScheme != state)
        {
            this.AuthHeader = "";
            if (state == 3)
            {
                this.userName = this.password = "";
            }
        }
        authScheme = state;
    }/* End Sub */

    public void SetAuthHeader(string header)
    {
        this.AuthHeader = (header == null ? "" : header);
        // UpdateAuthHeader has no case for 2, so later credential changes keep this header unless
        // either credential becomes empty.
        authScheme = 2;
    }/* End Sub */
    
    public void SetPassword(string value)
    {
        this.password = TextHelper.NullToEmpty(value);
        this.UpdateAuthHeader();
    }/* End Sub */

    public void SetPort(int value)
    {
        port = value;
    }/* End Sub */

    public void SetHost(string value)
    {
        this.host = (value != null) ? value : "";
    }/* End Sub */

    public void SetProxyMode(int value)
    {
        proxyMode = value;
    }/* End Sub */

    public void SetUserName(string value)
    {
        this.userName = TextHelper.NullToEmpty(value);
        this.UpdateAuthHeader();
    }/* End Sub */

    public void SetEnabled(bool value)
    {
        enabled = value;
    }/* End Sub */

    public static bool IsSystemProxyEnabled(bool throwOnError)
    {
        #pragma warning disable 168
        try
        {
            return RegistryReader.ReadValue(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings","ProxyEnable").Equals("1");
        }catch(Exception ex){
            // Exceptions are rethrown only when throwOnError is set; otherwise the result is
            // false, as it is for any value other than "1".
            if (throwOnError) throw;
        }/* End Try */
        #pragma warning restore 168
        return false;
    }/* End Function */

    public static string GetSystemProxyServer(bool throwOnError)
    {
        #pragma warning disable 168
        try
        {
            return RegistryReader.ReadValue(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings","ProxyServer");
        }catch(Exception ex){
            if (throwOnError) throw;
        }/* End Try */
        #pragma warning restore 168
        return "";
    }/* End Function */

    private void UpdateAuthHeader()
    {
        // Either credential being empty clears the header whatever the scheme.
        if ((this.userName.Length == 0) || (this.password.Length == 0))
        {
            this.AuthHeader = "";
            return;
        }

        switch (authScheme)
        {
        case 0:
            // User name and password are joined with a colon before encoding, e.g. "a" and "b"
            // become "a:b".
            this.AuthHeader = "Basic " + TextHelper.Encode(1,this.userName + ":" + this.password);
            break;
        // Schemes 1 and 4, like any other value besides 0, leave the current header unchanged.
        case 1:
            break;
        case 4:
            break;
        }/* End Select */
    }/* End Sub */

    public override object Clone()
    {
        // Every field is a value type or an immutable string, so later setter calls on the copy or
        // the original do not affect the other.
        return this.MemberwiseClone();
    }/* End Function */

}/* End Class */

internal sealed class RegistryReader
{

    public static string ReadValue(string keyPath, string valueName)
    {
        return ReadKeyValue(Registry.CurrentUser,keyPath,valueName);
    }/* End Function */

    private static string ReadKeyValue(RegistryKey root, string keyPath, string valueName)
    {
        RegistryKey key = root.OpenSubKey(keyPath);
        if (key == null)
        {
            return string.Empty;
        }
        try
        {
            // When the value is missing, GetValue returns null and ToString throws; the catch
            // turns that into an empty string.
            return key.GetValue(valueName).ToString();
        }catch(Exception){
            return string.Empty;
        }/* End Try */
    }/* End Function */

}/* End Class */
}
