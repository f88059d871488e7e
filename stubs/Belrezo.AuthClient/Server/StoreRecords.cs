// Stands in for the store server's tables: the records the stand-in keeps in memory for the life
// of the process (accounts, sessions, reviews, entitlements, licence keys, billing profiles,
// gifts, purchases and download grants).
using System;
using System.Collections.Generic;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;

namespace Belrezo.AuthClient.Server
{
    internal class Account
    {
        public int Id;
        public string Email;
        public string PasswordSalt;
        public string PasswordHash;
        public string UserName;
        public string FirstName;
        public string LastName;
        public string FullName;
        public string Address1;
        public string Address2;
        public string City;
        public string State;
        public string Zip;
        public string Country;
        public string PhoneNumber;
        public bool SubscribeToNewsletter;
        public AccountStatus Status;
        public decimal StoreCredit;
        public int Age;
        public Guid ReferralCode;
        public Guid ReferredByReferralCode;
        public DateTime DateCreated;

        /// <summary>Products the account may download, with the date each was acquired.</summary>
        public readonly Dictionary<ulong, DateTime> Owned = new Dictionary<ulong, DateTime>();

        /// <summary>Wish list in the order products were added.</summary>
        public readonly List<ulong> WishList = new List<ulong>();

        /// <summary>Billing profile; null until one is saved.</summary>
        public BillingProfile Billing;
    }

    internal class Session
    {
        public string Token;
        public int AccountId;
        public Guid MachineId;
        public HardwareSettings Hardware;
        public DateTime LastSeenUtc;
    }

    internal class Review
    {
        public ulong Id;
        public ulong ProductId;
        public int AccountId;
        public string UserName;
        public uint Rating;
        public string Text;
        public DateTime DateCreated;
        public DateTime DateLastModified;
    }

    internal class AbuseRecord
    {
        public ulong ReviewId;
        public int ReportedBy;
        public string Text;
        public DateTime DateCreated;
    }

    internal class IssuedKey
    {
        public Guid Id;
        public int AccountId;
        public ulong ProductId;
        public string ProductKey;
        public DateTime DateAssigned;

        /// <summary>Machine the key is bound to.</summary>
        public Guid MachineId;
    }

    internal class BillingProfile
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Address;
        public string Address2;
        public string City;
        public string State;
        public string Zip;
        public string Country;
        public string Telephone;
        public readonly List<StoredCard> Cards = new List<StoredCard>();
    }

    /// <summary>Card metadata only: the full number and the CVV are never kept.</summary>
    internal class StoredCard
    {
        public string MerchantCardId;
        public string CardName;
        public string CardType;
        public string LastFour;
        public int NumberLength;
        public string Address;
        public string Zip;
        public string ExpirationMonth;
        public string ExpirationYear;
    }

    internal class GiftLine
    {
        /// <summary>0 for a gift card (store credit).</summary>
        public ulong ProductId;
        public decimal Amount;
    }

    internal class GiftRecord
    {
        public Guid GiftId;
        public string RedemptionCode;
        public string RecipientEmail;
        public string Message;
        public int FromAccountId;
        public readonly List<GiftLine> Lines = new List<GiftLine>();
        public int? RedeemedBy;
        public DateTime? DateRedeemed;
    }

    internal class PurchaseRecord
    {
        public string ConfirmationNumber;
        public int AccountId;
        public DateTime DatePurchased;
        public decimal Total;
        public decimal CreditApplied;
        public decimal AmountCharged;
        public readonly List<ulong> Products = new List<ulong>();
    }

    internal class OutgoingMail
    {
        public string To;
        public string Subject;
        public string Body;
        public DateTime DateQueued;
    }

    /// <summary>A download granted by Products_RequestDownload, redeemed by ContentClientProxy.</summary>
    internal class FileGrant
    {
        public string Token;
        public string SessionToken;
        public string FileName;
        public DateTime ExpiresUtc;
        public StoreState Store;
    }
}
