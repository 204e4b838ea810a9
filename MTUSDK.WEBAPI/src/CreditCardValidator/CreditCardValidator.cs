using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CreditCardValidator
{
    /// <summary>
    /// Unknown is the fallback when no IIN pattern or RID matches, or when the Luhn check fails.
    /// </summary>
    public enum CardIssuer
    {
        AmericanExpress,
        ChinaUnionPay,
        Dankort,
        DinersClub,
        Discover,
        Hipercard,
        JCB,
        Laser,
        Maestro,
        MasterCard,
        RuPay,
        Solo,
        Switch,
        Visa,
        Unknown
    }

    /// <summary>
    /// Finds the card brand from the leading digits (IIN) of a PAN or from the RID of an EMV application identifier
    /// </summary>
    public class CreditCardDetector
    {
        /// <summary>
        /// IIN ranges, tried in order (narrower ranges before the wider ones they overlap)
        /// </summary>
        private static readonly (CardIssuer Issuer, string Pattern)[] IINs =
        {
            (CardIssuer.Dankort, "^5019"),
            (CardIssuer.Hipercard, "^(606282|3841)"),
            (CardIssuer.Laser, "^(6304|6706|6709|6771)"),
            (CardIssuer.Solo, "^(6334|6767)"),
            (CardIssuer.Switch, "^(564182|633110|6333|6759)"),
            (CardIssuer.Maestro, "^(5018|5020|5038|5893|676[1-3])"),
            (CardIssuer.AmericanExpress, "^3[47]"),
            (CardIssuer.DinersClub, "^3(0[0-5]|095|[689])"),
            (CardIssuer.JCB, "^35(2[89]|[3-8])"),
            (CardIssuer.Visa, "^4"),
            (CardIssuer.MasterCard, "^(5[1-5]|222[1-9]|22[3-9]|2[3-6]|27[01]|2720)"),
            (CardIssuer.Discover, "^(6011|64[4-9]|65)"),
            (CardIssuer.ChinaUnionPay, "^62"),
            (CardIssuer.RuPay, "^(60|508|81|82)")
        };

        /// <summary>
        /// Registered application provider identifiers (RID, the first 5 bytes of an AID)
        /// </summary>
        private static readonly Dictionary<string, CardIssuer> RIDs = new Dictionary<string, CardIssuer>
        {
            { "A000000003", CardIssuer.Visa },
            { "A000000004", CardIssuer.MasterCard },
            { "A000000025", CardIssuer.AmericanExpress },
            { "A000000065", CardIssuer.JCB },
            { "A000000121", CardIssuer.Dankort },
            { "A000000152", CardIssuer.Discover },
            { "A000000333", CardIssuer.ChinaUnionPay },
            { "A000000524", CardIssuer.RuPay }
        };

        /// <summary>
        /// Detects the brand of a (possibly masked) PAN
        /// </summary>
        public CreditCardDetector(string pan) : this(pan, false, false)
        {
        }

        /// <summary>
        /// Detects the brand of a PAN, checking its Luhn digit if checkLuhn is set, or of a RID (10 hex digits) if isRid is set
        /// </summary>
        public CreditCardDetector(string number, bool checkLuhn, bool isRid)
        {
            // Stays Unknown unless a branch below finds a match. A null number throws in either
            // branch.
            CardIssuer issuer = CardIssuer.Unknown;
            if (isRid)
            {
                // The key must be exactly the 10-digit RID, in any letter case. A full AID, with
                // its extra digits after the RID, finds no entry.
                issuer = RIDs.TryGetValue(number.ToUpperInvariant(), out CardIssuer registered) ? registered : CardIssuer.Unknown;
            }
            else if (!checkLuhn || number.Reverse().Select((c, i) => (i % 2 == 0 ? c : "0246813579"[c - '0']) - '0').Sum() % 10 == 0)
            {
                // Luhn check: counting from the right, every second digit is replaced through the
                // table by the digit sum of its double, e.g. 7 → 14 → 1+4 = 5, and the total must
                // be a multiple of 10. An empty number sums to 0 and passes. Patterns are tried in
                // array order and the first match wins, so "3841…" is Hipercard even though
                // DinersClub's ^3[689] also matches it.
                issuer = IINs.Where(iin => Regex.IsMatch(number, iin.Pattern)).Select(iin => iin.Issuer).DefaultIfEmpty(CardIssuer.Unknown).First();
            }
            BrandName = issuer.ToString();
        }

        /// <summary>
        /// Name of the CardIssuer found, "Unknown" if none
        /// </summary>
        public string BrandName { get; }
    }
}
