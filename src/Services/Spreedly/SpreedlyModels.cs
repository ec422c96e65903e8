/*
 * Data shapes for storing a card with Spreedly. The request nests the card fields under
 * payment_method.credit_card. The response's transaction carries success, state and the stored
 * payment method with its token and last four digits. An exception covers a refused card.
 */
using System;

namespace Zalraria.Services.Spreedly
{
    /// <summary>
    /// Body of Spreedly's payment_methods call; the snake_case names are the JSON keys.
    /// </summary>
    public class SpreedlyPaymentMethodRequest
    {
        public PaymentMethod payment_method { get; set; }

        public class PaymentMethod
        {
            public CreditCard credit_card { get; set; }
        }

        public class CreditCard
        {
            /// <summary>
            /// Number, month, year and verification value are strings, so they are sent exactly as
            /// typed, keeping leading zeros such as month "03".
            /// </summary>
            public string number { get; set; }
            public string month { get; set; }
            public string year { get; set; }
            public string verification_value { get; set; }
            public string first_name { get; set; }
            public string last_name { get; set; }
        }
    }

    public class SpreedlyTransactionResponse
    {
        public Transaction transaction { get; set; }

        public class Transaction
        {
            /// <summary>
            /// succeeded and state are read straight from the response JSON.
            /// </summary>
            public bool succeeded { get; set; }
            public string state { get; set; }
            public PaymentMethod payment_method { get; set; }
        }

        public class PaymentMethod
        {
            public string token { get; set; }
            public string fingerprint { get; set; }
            public string month { get; set; }
            public string year { get; set; }
            public string last_four_digits { get; set; }
            public string payment_method_type { get; set; }
            public string card_type { get; set; }
        }
    }

    /// <summary>
    /// Spreedly refused the card; the message holds its answer.
    /// </summary>
    public class SpreedlyException : Exception
    {
        public SpreedlyException(string message) : base(message)
        {
        }
    }
}
