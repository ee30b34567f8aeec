using System;
using System.IO;
using Xunit;

namespace DalroNia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which keeps two services from using port
    /// 5080 at once.
    /// </summary>
    [Collection("WebApi")]
    public class RegisterTests
    {
        private const string Form = "type \"First Name\" Ann\ntype \"Last Name\" Smith\ntype Email ann@example.com\ntype Company Acme\n"
            + "pick Country \"United Kingdom\"\ntap Register\nwait 3";

        [Fact]
        public void ANewUserRegistersWithTheWebServiceAndGoesOnToTheMenu()
        {
            var web = PhoneScript.NewDataDir();
            // The service is given the key the app expects, and its data directory is where the
            // accepted registration is written.
            var output = PhoneScript.WithWebApi("dalronia-register", web, () => PhoneScript.Run(PhoneScript.NewDataDir(), "toggle \"Read Privacy Policy\"\n" + Form + "\ntap OK"));

            Assert.Contains("(prompt) SADP+ Registration: Thank you for registering", PhoneScript.After(output, "wait 3"));
            Assert.Contains("[Label] Version 1.0", PhoneScript.After(output, "tap OK"));
            var line = Assert.Single(File.ReadAllLines(Path.Combine(web, "registrations.jsonl")));
            Assert.Contains("\"Email\":\"ann@example.com\"", line);
            // The country picked as United Kingdom is sent under its full name.
            Assert.Contains("\"Country\":\"United Kingdom of Great Britain and Northern Ireland\"", line);
        }

        [Fact]
        public void AnInvalidFormIsNotSentAndARefusedRegistrationShowsTheFailure()
        {
            // The first Register has an empty first name, an incomplete email and no country, so
            // it must show errors and send nothing.
            var output = PhoneScript.WithWebApi("not-the-app-key", PhoneScript.NewDataDir(), () => PhoneScript.Run(PhoneScript.NewDataDir(),
                "type \"First Name\" \"\"\ntype Email bob@\ntoggle \"Read Privacy Policy\"\ntap Register\n" + Form));

            var first = output.IndexOf("> tap Register", StringComparison.Ordinal);
            // This takes the screen between the first Register and the next typed field, which
            // After, finding only the last Register, cannot give.
            var invalid = output.Substring(first, output.IndexOf("> type", first, StringComparison.Ordinal) - first);
            Assert.Contains("[Label] A first name is required.", invalid);
            Assert.Contains("[Label] A valid email is required.", invalid);
            Assert.Contains("[Label] Please pick a country", invalid);
            Assert.DoesNotContain("Unfortunately", invalid);
            Assert.Contains("[Label] Unfortunately registration failed.", PhoneScript.After(output, "wait 3"));
        }

        [Fact]
        public void ThePrivacyPolicyOpensAndClosesFromRegisterAndFromContact()
        {
            var output = PhoneScript.Run(PhoneScript.NewDataDir(),
                "tap \"Read Privacy Policy\"\ntap Close\ntap Skip\ntap Contact\ntap \"Privacy Policy\"\ntap Close");

            const string Shown = "(asset pdfjs-1/web/viewer.html found, asset Content/PrivacyPolicy.pdf found)";
            Assert.Contains(Shown, PhoneScript.After(output, "tap \"Read Privacy Policy\""));
            Assert.Contains(Shown, PhoneScript.After(output, "tap \"Privacy Policy\""));
            // Splitting on "[Web]" gives one more part than it has matches, so the viewer was
            // shown exactly twice.
            Assert.Equal(2, output.Split("[Web]").Length - 1);
            Assert.Contains("[Page] Contact", PhoneScript.After(output, "tap Close"));
        }
    }
}
