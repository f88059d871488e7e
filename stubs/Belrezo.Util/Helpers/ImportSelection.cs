// Stand-in for Belrezo.Util.Helpers.ImportSelection (maker's library, not served by any registry): only the members the client uses.
namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// Which contact sources the user picked in the invite wizard.
    /// </summary>
    public class ImportSelection
    {
        public bool ImportFacebook { get; set; }

        public bool ImportGmail { get; set; }

        public bool ImportLinkedin { get; set; }

        public bool ImportOutlook { get; set; }

        public bool ImportTwitter { get; set; }

        public bool ImportEmailManually { get; set; }
    }
}
