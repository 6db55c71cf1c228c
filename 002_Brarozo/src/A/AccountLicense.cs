/*
 * Holds email, password, activation code, a JF value and an expiration date, and derives a
 * whole-day countdown from that date.
 */
namespace A
{
    using System;

    internal class AccountLicense
    {
        public AccountLicense()
        {
        }

        public String Email { get; set; }
        public String Password { get; set; }
        public String ActivationCode { get; set; }
        public JF License { get; set; }
        public DateTime ExpirationDate { get; set; }

        public Int32 DaysToExpiration
        {
            get
            {
                int days = (this.ExpirationDate - DateTime.UtcNow).Days;
                // TimeSpan.Days truncates toward zero, so 10 hours left gives 0 and is reported as
                // 1, while 36 hours left gives 1; past dates give 0 or negative values.
                return (days == 0 ? 1 : days);
            }
        }
    }
}
