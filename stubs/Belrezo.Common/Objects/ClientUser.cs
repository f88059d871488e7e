// Stand-in for Belrezo.Common.Objects.ClientUser (maker's library, not served by any registry): only the members the client uses.
using System;
using Belrezo.Common.Collections;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class ClientUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public bool SubscribeToNewsletter { get; set; }
        public AccountStatus AccountStatusId { get; set; }
        public decimal StoreCredit { get; set; }
        public Guid ReferralCode { get; set; }
        public Guid ReferredByUserReferralCode { get; set; }
    }
}
