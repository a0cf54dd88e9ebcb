/*
 * xUnit tests of the library parts that run without a server: parsing replies and settings,
 * error-code texts, turning error bodies into APIException, and the Atom XML written for a user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using Provisioning_Utils;
using Xunit;

// The server tests share one stand-in, the static token and the settings file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LibraryTests
{
    [Fact]
    public void Properties_skip_comments_and_keep_equals_in_values()
    {
        // The input mixes a comment, a blank line and "\r\n" endings, and the token holds '='
        // signs that must stay in the value.
        Dictionary<string, string> props = ProvisioningConf.getPropertiesFromString("# reply\r\nAUTHTOKEN=ab=12==\r\n\r\nRESULT=TRUE\r\n");

        Assert.Equal(2, props.Count);
        Assert.Equal("ab=12==", props["AUTHTOKEN"]);
        Assert.Equal("TRUE", props["RESULT"]);
    }

    [Fact]
    public void Settings_come_from_the_shipped_file_and_missing_ones_have_defaults()
    {
        // These hold only while the shipped Provisioning.conf points ACCOUNTS_SERVER at localhost
        // and leaves HTTP_PROXY_PORT unset or empty.
        Assert.StartsWith("http://localhost:", ProvisioningConf.getStringValue(ProvisioningConstants.ACCOUNTS_SERVER));
        Assert.Equal(-1, ProvisioningConf.getIntValue(ProvisioningConstants.HTTP_PROXY_PORT));
        Assert.Null(ProvisioningConf.getStringValue("NO_SUCH_KEY"));
        Assert.Equal(-1, ProvisioningConf.getIntValue("NO_SUCH_KEY"));
        Assert.False(ProvisioningConf.getBoolValue("NO_SUCH_KEY"));
    }

    [Fact]
    public void Error_codes_have_descriptions()
    {
        Assert.Equal("U101:User not found", new APIException(APIException.U101).getMessage());
        // The unknown code is appended to the fallback text with no separator.
        Assert.Equal("No description Available for the specific errorCodeX9", APIException.getErrorDescription("X9"));
    }

    [Fact]
    public void Error_bodies_become_exceptions()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<EvdezaAPIError><error code='U104' message='Invalid Email ID'/></EvdezaAPIError>");
        // A file URI makes WebRequest return a file request whose response stream is the file
        // contents, so getException can read a given body without a server.
        APIException exp = ProvisioningUtil.getException(WebRequest.Create(new Uri(file)).GetResponse());
        Assert.Equal("U104:Invalid Email ID", exp.getMessage());

        File.WriteAllText(file, "Internal Server Error");
        // A body that is not the error XML gives code API102.
        Assert.Equal("API102", ProvisioningUtil.getException(WebRequest.Create(new Uri(file)).GetResponse()).getErrorCode());
        File.Delete(file);
    }

    [Fact]
    public void User_xml_escapes_values_and_marks_the_first_address_primary()
    {
        // Apostrophes, ampersands and quotes in the values would make LoadXml fail unless
        // getUserXml escapes them.
        UserEntry entry = new UserEntry("g1", new List<string> { "o'neil@example.com", "b&b@example.com" }, "Tom & \"Jerry\"", "T'J", "US", "UTC", "en");

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(entry.getUserXml());
        Assert.Equal("http://www.w3.org/2005/Atom", doc.DocumentElement.NamespaceURI);

        XmlNodeList emails = doc.GetElementsByTagName("zb:email");
        Assert.Equal("o'neil@example.com", ((XmlElement)emails[0]).GetAttribute("email"));
        Assert.Equal("true", ((XmlElement)emails[0]).GetAttribute("primary"));
        Assert.Equal("false", ((XmlElement)emails[1]).GetAttribute("primary"));
        XmlElement props = (XmlElement)doc.GetElementsByTagName("zb:properties")[0];
        Assert.Equal("Tom & \"Jerry\"", props.GetAttribute("fullname"));
        Assert.Equal("T'J", props.GetAttribute("displayname"));
        // An entry with no evdezaId yet writes no unique-id attribute.
        Assert.False(props.HasAttribute("unique-id"));
    }
}
