// Stand-in for Belrezo.Util.Helpers.ImportedContact (maker's library, not served by any registry): only the members the client uses.
namespace Belrezo.Util.Helpers
{
    /// <summary>
    /// One contact brought in by an import.
    /// </summary>
    public class ImportedContact
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }
    }
}
