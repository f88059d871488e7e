// Stand-in for Belrezo.Common.Objects.Customer (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Collections.Generic;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class Customer
    {
        public Customer()
        {
            Cards = new List<CreditCard>();
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public List<CreditCard> Cards { get; set; }
    }
}
