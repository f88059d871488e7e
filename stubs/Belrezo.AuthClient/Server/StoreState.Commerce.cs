// Stands in for the store server's billing, entitlement and download-grant services: billing
// profiles and card metadata, coupons, quotes and purchases, gifts and download grants. No payment
// processor exists here: an order with something to pay is answered unpaid unless a test has
// switched the stand-in to paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Belrezo.Common.Collections;
using Belrezo.Common.Objects;
using Belrezo.Util.Helpers;

namespace Belrezo.AuthClient.Server
{
    internal partial class StoreState
    {
        internal const string UnpaidMessage = "Payment was not completed: the billing service is not available, so nothing was charged and nothing was granted.";

        private readonly List<GiftRecord> _gifts = new List<GiftRecord>();
        private readonly List<PurchaseRecord> _purchases = new List<PurchaseRecord>();
        private int _nextPurchase = 1;

        #region billing profile

        private BillingProfile DefaultProfile(Account account)
        {
            return new BillingProfile
            {
                FirstName = account.FirstName,
                LastName = account.LastName,
                Email = account.Email,
                Address = account.Address1,
                Address2 = account.Address2,
                City = account.City,
                State = account.State,
                Zip = account.Zip,
                Country = account.Country,
                Telephone = account.PhoneNumber
            };
        }

        private static CreditCard ToCard(StoredCard c)
        {
            return new CreditCard
            {
                MerchantCardId = c.MerchantCardId,
                CardName = c.CardName,
                CardType = c.CardType,
                CardNumber = new string('*', Math.Max(0, c.NumberLength - 4)) + c.LastFour,
                CardExpirationMonth = c.ExpirationMonth,
                CardExpirationYear = c.ExpirationYear,
                Address = c.Address,
                Zip = c.Zip
            };
        }

        /// <summary>The account's billing profile; one prefilled from the account when none was saved.</summary>
        internal Customer GetCustomer(Session session)
        {
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                BillingProfile b = account.Billing ?? DefaultProfile(account);
                var customer = new Customer
                {
                    FirstName = b.FirstName,
                    LastName = b.LastName,
                    Email = b.Email,
                    Address = b.Address,
                    Address2 = b.Address2,
                    City = b.City,
                    State = b.State,
                    Zip = b.Zip,
                    Country = b.Country,
                    Telephone = b.Telephone
                };
                customer.Cards.AddRange(b.Cards.Select(ToCard));
                return customer;
            }
        }

        /// <summary>Saves the account's billing profile, whether or not one was saved before.</summary>
        internal bool SaveCustomer(Session session, Customer customer, out string errMsg)
        {
            errMsg = string.Empty;
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                if (customer == null)
                {
                    errMsg = "No billing information was sent.";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(customer.FirstName) || string.IsNullOrWhiteSpace(customer.LastName)
                    || string.IsNullOrWhiteSpace(customer.Address) || string.IsNullOrWhiteSpace(customer.City) || string.IsNullOrWhiteSpace(customer.Zip))
                {
                    errMsg = "Name, address, city and postal code are required.";
                    return false;
                }

                BillingProfile b = account.Billing ?? new BillingProfile();
                b.FirstName = customer.FirstName.Trim();
                b.LastName = customer.LastName.Trim();
                b.Email = string.IsNullOrWhiteSpace(customer.Email) ? account.Email : customer.Email.Trim();
                b.Address = customer.Address.Trim();
                b.Address2 = customer.Address2;
                b.City = customer.City.Trim();
                b.State = customer.State;
                b.Zip = customer.Zip.Trim();
                b.Country = customer.Country;
                b.Telephone = customer.Telephone;
                account.Billing = b;

                // Cards sent with the profile are stored as metadata, like Customer_AddCard.
                foreach (CreditCard card in customer.Cards ?? new List<CreditCard>())
                {
                    if (card != null && string.IsNullOrEmpty(card.MerchantCardId))
                    {
                        string ignored;
                        AddCardLocked(account, card, out ignored);
                    }
                }

                return true;
            }
        }

        private static string Digits(string number)
        {
            return new string((number ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        private static bool ExpiryValid(string month, string year)
        {
            int m, y;
            if (!int.TryParse(month, out m) || !int.TryParse(year, out y) || m < 1 || m > 12)
            {
                return false;
            }

            if (y < 100)
            {
                y += 2000;
            }

            var now = DateTime.Now;
            return y > now.Year || (y == now.Year && m >= now.Month);
        }

        private bool AddCardLocked(Account account, CreditCard card, out string errMsg)
        {
            errMsg = string.Empty;
            string digits = Digits(card.CardNumber);
            if (!ValidationUtils.VerifyCardNumber(digits))
            {
                errMsg = "The card number is not valid.";
                return false;
            }

            if (!ExpiryValid(card.CardExpirationMonth, card.CardExpirationYear))
            {
                errMsg = "The card's expiration date is not valid.";
                return false;
            }

            if (account.Billing == null)
            {
                account.Billing = DefaultProfile(account);
            }

            var stored = new StoredCard
            {
                MerchantCardId = "card-" + Guid.NewGuid().ToString("N").Substring(0, 12),
                CardType = card.CardType,
                LastFour = digits.Substring(digits.Length - 4),
                NumberLength = digits.Length,
                Address = card.Address,
                Zip = card.Zip,
                ExpirationMonth = card.CardExpirationMonth,
                ExpirationYear = card.CardExpirationYear
            };
            stored.CardName = string.IsNullOrWhiteSpace(card.CardName) || Digits(card.CardName).Length > 4
                ? string.Format("{0} ending in {1}", string.IsNullOrEmpty(card.CardType) ? "Card" : card.CardType, stored.LastFour)
                : card.CardName;
            account.Billing.Cards.Add(stored);

            // The caller reads the new id from the card it passed in.
            card.MerchantCardId = stored.MerchantCardId;
            return true;
        }

        internal bool AddCard(Session session, CreditCard card, out string errMsg)
        {
            lock (_sync)
            {
                if (card == null)
                {
                    errMsg = "No card was sent.";
                    return false;
                }

                return AddCardLocked(FindAccount(session.AccountId), card, out errMsg);
            }
        }

        internal bool EditCard(Session session, CreditCard card, out string errMsg)
        {
            errMsg = string.Empty;
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                StoredCard stored = card == null || account.Billing == null ? null : account.Billing.Cards.FirstOrDefault(c => c.MerchantCardId == card.MerchantCardId);
                if (stored == null)
                {
                    errMsg = "The card was not found.";
                    return false;
                }

                if (!ExpiryValid(card.CardExpirationMonth, card.CardExpirationYear))
                {
                    errMsg = "The card's expiration date is not valid.";
                    return false;
                }

                // A masked number (as returned by Customer_Get) keeps the stored digits.
                string digits = Digits(card.CardNumber);
                bool masked = (card.CardNumber ?? string.Empty).IndexOfAny(new[] { '*', 'X', 'x' }) >= 0 || string.IsNullOrWhiteSpace(card.CardNumber);
                if (!masked)
                {
                    if (!ValidationUtils.VerifyCardNumber(digits))
                    {
                        errMsg = "The card number is not valid.";
                        return false;
                    }

                    stored.LastFour = digits.Substring(digits.Length - 4);
                    stored.NumberLength = digits.Length;
                }

                stored.CardType = card.CardType;
                stored.CardName = string.IsNullOrWhiteSpace(card.CardName) ? string.Format("{0} ending in {1}", card.CardType, stored.LastFour) : card.CardName;
                stored.ExpirationMonth = card.CardExpirationMonth;
                stored.ExpirationYear = card.CardExpirationYear;
                stored.Address = card.Address;
                stored.Zip = card.Zip;
                return true;
            }
        }

        internal bool RemoveCard(Session session, string cardId, out string errMsg)
        {
            errMsg = string.Empty;
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                int removed = account.Billing == null ? 0 : account.Billing.Cards.RemoveAll(c => c.MerchantCardId == cardId);
                if (removed == 0)
                {
                    errMsg = "The card was not found.";
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region coupons and purchases

        private SeedCoupon FindCoupon(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            DateTime now = DateTime.Now;
            return _seed.Coupons.FirstOrDefault(c => string.Equals(c.Code, code.Trim(), StringComparison.OrdinalIgnoreCase)
                && (c.ValidFrom == default(DateTime) || c.ValidFrom <= now)
                && (c.ValidTo == default(DateTime) || c.ValidTo >= now));
        }

        internal bool ApplyCoupon(string code, out Coupon coupon, out string errMsg)
        {
            coupon = null;
            errMsg = string.Empty;
            lock (_sync)
            {
                SeedCoupon c = FindCoupon(code);
                if (c == null)
                {
                    errMsg = "The coupon code is not valid or has expired.";
                    return false;
                }

                coupon = new Coupon { Name = c.Name, Description = c.Description, RedemptionCode = c.Code };
                return true;
            }
        }

        private class OrderLine
        {
            public SeedProduct Product;
            public ProductPurchaseRequest Request;
            public Gift Gift;
            public decimal Amount;
            public bool IsGiftCard;
        }

        /// <summary>
        /// Prices the order from the catalogue (never from the client's prices) and, for a real
        /// purchase, grants it. Returns false with a message for an unpaid or invalid order.
        /// </summary>
        internal bool Purchase(PurchaseRequest req, Session session, bool paymentsSucceed, PurchaseResponse resp, out string errMsg)
        {
            errMsg = string.Empty;
            lock (_sync)
            {
                Account account = session == null ? null : FindAccount(session.AccountId);
                var lines = new List<OrderLine>();
                var items = (req.RequestedProducts ?? new List<ProductPurchaseRequest>()).Select(r => new { Request = r, Gift = (Gift)null })
                    .Concat((req.RequestedGifts ?? new List<Gift>()).Where(g => g != null)
                        .SelectMany(g => (g.GiftItems ?? new List<ProductPurchaseRequest>()).Select(r => new { Request = r, Gift = g })));

                foreach (var item in items)
                {
                    if (item.Request == null)
                    {
                        continue;
                    }

                    int quantity = Math.Max(1, item.Request.Quantity);
                    if (item.Request.ProductId == 0)
                    {
                        decimal amount = item.Request.GiftAmount.HasValue ? (decimal)item.Request.GiftAmount.Value : (item.Request.Price == null ? 0 : item.Request.Price.RetailPrice);
                        if (amount <= 0)
                        {
                            errMsg = "A gift card in the order has no amount.";
                            return false;
                        }

                        lines.Add(new OrderLine { Request = item.Request, Gift = item.Gift, Amount = Math.Round(amount, 2) * quantity, IsGiftCard = true });
                        continue;
                    }

                    SeedProduct product = FindSeedProduct(item.Request.ProductId);
                    if (product == null)
                    {
                        resp.UnavailableProducts.Add(item.Request);
                        continue;
                    }

                    lines.Add(new OrderLine { Product = product, Request = item.Request, Gift = item.Gift, Amount = product.Price * quantity });
                }

                if (resp.UnavailableProducts.Count > 0)
                {
                    errMsg = "Some products in the order are not available for purchase: " + string.Join(", ", resp.UnavailableProducts.Select(p => p.Name)) + ".";
                    return false;
                }

                if (lines.Count == 0)
                {
                    errMsg = "The order is empty.";
                    return false;
                }

                // Coupon: at most one, applied to the taxable (non gift card) lines.
                SeedCoupon coupon = null;
                Coupon requested = (req.Coupons ?? new List<Coupon>()).FirstOrDefault(c => c != null);
                if (requested != null)
                {
                    coupon = FindCoupon(requested.RedemptionCode);
                    if (coupon == null)
                    {
                        errMsg = "The coupon code is not valid or has expired.";
                        return false;
                    }
                }

                decimal subTotal = lines.Sum(l => l.Amount);
                decimal nonTaxed = lines.Where(l => l.IsGiftCard).Sum(l => l.Amount);
                decimal taxable = subTotal - nonTaxed;
                decimal discount = 0;
                if (coupon != null)
                {
                    discount = Math.Min(taxable, Math.Round(taxable * coupon.PercentOff / 100m, 2) + coupon.AmountOff);
                }

                decimal tax = Math.Round((taxable - discount) * _seed.TaxRate, 2, MidpointRounding.AwayFromZero);
                decimal total = subTotal - discount + tax;
                decimal credit = account == null ? 0 : account.StoreCredit;
                decimal creditApplied = Math.Min(credit, total);

                resp.SubTotal = subTotal;
                resp.NonTaxedTotal = nonTaxed;
                resp.Discount = discount;
                resp.Tax = tax;
                resp.Total = total;
                resp.CreditBeforePurchase = credit;
                resp.CreditApplied = creditApplied;
                resp.AmountCharged = total - creditApplied;

                if (req.IsPrePurchase)
                {
                    return true;
                }

                if (account == null)
                {
                    errMsg = "You must be logged in to complete a purchase.";
                    resp.CreditApplied = 0;
                    resp.AmountCharged = 0;
                    return false;
                }

                // Anything with a price needs a payment; coupons and store credit do not replace it.
                if (subTotal > 0)
                {
                    if (!paymentsSucceed)
                    {
                        errMsg = UnpaidMessage;
                        resp.CreditApplied = 0;
                        resp.AmountCharged = 0;
                        return false;
                    }

                    if (resp.AmountCharged > 0 && !HasUsableCard(account, req.Card))
                    {
                        errMsg = "No valid payment card was given for the order.";
                        resp.CreditApplied = 0;
                        resp.AmountCharged = 0;
                        return false;
                    }
                }

                Grant(account, session, req, lines, resp);
                return true;
            }
        }

        private static bool HasUsableCard(Account account, CreditCard card)
        {
            if (card == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(card.MerchantCardId))
            {
                return account.Billing != null && account.Billing.Cards.Any(c => c.MerchantCardId == card.MerchantCardId);
            }

            return ValidationUtils.VerifyCardNumber(Digits(card.CardNumber)) && ExpiryValid(card.CardExpirationMonth, card.CardExpirationYear);
        }

        private void Grant(Account account, Session session, PurchaseRequest req, List<OrderLine> lines, PurchaseResponse resp)
        {
            DateTime now = DateTime.Now;
            account.StoreCredit -= resp.CreditApplied;

            var record = new PurchaseRecord
            {
                ConfirmationNumber = string.Format("AV{0:yyyyMMdd}-{1:D5}", now, _nextPurchase++),
                AccountId = account.Id,
                DatePurchased = now,
                Total = resp.Total,
                CreditApplied = resp.CreditApplied,
                AmountCharged = resp.AmountCharged
            };

            foreach (OrderLine line in lines.Where(l => l.Gift == null))
            {
                if (line.IsGiftCard)
                {
                    // A gift card bought for oneself becomes store credit.
                    account.StoreCredit += line.Amount;
                    continue;
                }

                GrantProductLocked(account, line.Product, line.Request.ForMachineId != Guid.Empty ? line.Request.ForMachineId : session.MachineId, now);
                record.Products.Add(line.Product.Id);
            }

            foreach (var group in lines.Where(l => l.Gift != null).GroupBy(l => l.Gift))
            {
                var gift = new GiftRecord
                {
                    GiftId = Guid.NewGuid(),
                    RedemptionCode = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant(),
                    RecipientEmail = (group.Key.GiftEmail ?? string.Empty).Trim(),
                    Message = group.Key.GiftMessage,
                    FromAccountId = account.Id
                };
                gift.Lines.AddRange(group.Select(l => new GiftLine { ProductId = l.IsGiftCard ? 0 : l.Product.Id, Amount = l.Amount }));
                _gifts.Add(gift);
                _outbox.Add(new OutgoingMail
                {
                    To = gift.RecipientEmail,
                    Subject = account.UserName + " sent you a gift",
                    Body = (gift.Message ?? string.Empty) + Environment.NewLine + "Redemption code: " + gift.RedemptionCode,
                    DateQueued = now
                });
            }

            _purchases.Add(record);
            resp.ConfirmationNumber = record.ConfirmationNumber;
            resp.DatePurchased = now;
        }

        private void GrantProductLocked(Account account, SeedProduct product, Guid machineId, DateTime when)
        {
            if (!account.Owned.ContainsKey(product.Id))
            {
                account.Owned.Add(product.Id, when);
            }

            EnsureKeyLocked(account, product, machineId);
            int count;
            _grantCounts.TryGetValue(product.Id, out count);
            _grantCounts[product.Id] = count + 1;
        }

        internal bool RedeemGift(Session session, string email, string code, out Gift gift, out string errMsg)
        {
            gift = null;
            errMsg = string.Empty;
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                GiftRecord record = string.IsNullOrWhiteSpace(code) ? null
                    : _gifts.FirstOrDefault(g => string.Equals(g.RedemptionCode, code.Trim(), StringComparison.OrdinalIgnoreCase));
                if (record == null || !string.Equals(record.RecipientEmail, (email ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    errMsg = "No gift with this code was sent to this e-mail address.";
                    return false;
                }

                if (record.RedeemedBy.HasValue)
                {
                    errMsg = "This gift has already been redeemed.";
                    return false;
                }

                DateTime now = DateTime.Now;
                gift = new Gift { GiftId = record.GiftId, GiftEmail = record.RecipientEmail, GiftMessage = record.Message, GiftCode = record.RedemptionCode };
                foreach (GiftLine line in record.Lines)
                {
                    if (line.ProductId == 0)
                    {
                        account.StoreCredit += line.Amount;
                        var card = new ProductPurchaseRequest
                        {
                            ProductId = 0,
                            ProductTypeId = ProductType.GiftCard,
                            Name = "Gift card",
                            GiftAmount = (double)line.Amount
                        };
                        card.Price.RetailPrice = line.Amount;
                        gift.GiftItems.Add(card);
                        continue;
                    }

                    SeedProduct product = FindSeedProduct(line.ProductId);
                    if (product == null)
                    {
                        continue;
                    }

                    GrantProductLocked(account, product, session.MachineId, now);
                    gift.GiftItems.Add(new ProductPurchaseRequest(BuildProduct(product, session), session.MachineId));
                }

                record.RedeemedBy = account.Id;
                record.DateRedeemed = now;
                return true;
            }
        }

        #endregion

        #region download grants

        /// <summary>
        /// Grants one download per request the account may make (free or owned product, known
        /// version); false when any request is refused.
        /// </summary>
        internal bool RequestDownloads(Session session, List<ProductRequest> requests, out List<FileExchangeMetadata> files)
        {
            files = new List<FileExchangeMetadata>();
            lock (_sync)
            {
                Account account = FindAccount(session.AccountId);
                if (requests == null || requests.Count == 0)
                {
                    return false;
                }

                var grants = new List<FileGrant>();
                foreach (ProductRequest request in requests)
                {
                    SeedProduct product = request == null ? null : FindSeedProduct(request.ProductId);
                    if (product == null)
                    {
                        files.Clear();
                        return false;
                    }

                    SeedVersion version = request.ProductVersionId == 0
                        ? VersionsNewestFirst(product).FirstOrDefault()
                        : product.Versions.FirstOrDefault(v => v.Id == request.ProductVersionId);
                    string path = version == null ? null : ContentPath(version.File);
                    if (path == null || !System.IO.File.Exists(path))
                    {
                        files.Clear();
                        return false;
                    }

                    bool free = product.Price <= 0;
                    if (!free && !account.Owned.ContainsKey(product.Id))
                    {
                        files.Clear();
                        return false;
                    }

                    Guid machineId = request.MachineId != Guid.Empty ? request.MachineId : session.MachineId;
                    if (free)
                    {
                        // A free download enters the account's download history.
                        GrantProductLocked(account, product, machineId, DateTime.Now);
                    }

                    var metadata = new FileExchangeMetadata { FileExchangeToken = Guid.NewGuid().ToString("N") };
                    metadata.LicenseKeys.AddRange(_keys
                        .Where(k => k.AccountId == account.Id && k.ProductId == product.Id && k.MachineId == machineId)
                        .Select(ToLicenseKey));
                    files.Add(metadata);
                    grants.Add(new FileGrant
                    {
                        Token = metadata.FileExchangeToken,
                        SessionToken = session.Token,
                        FileName = version.File,
                        ExpiresUtc = DateTime.UtcNow.AddHours(2),
                        Store = this
                    });
                }

                grants.ForEach(StoreRegistry.AddGrant);
                return true;
            }
        }

        #endregion
    }
}
