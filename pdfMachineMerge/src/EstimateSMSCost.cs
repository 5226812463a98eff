/*
 * Estimates the cost of sending an SMS merge for a template. It loads the template's data sheet,
 * finds the phone column, and validates each non-blank cell with libphonenumber. If every number
 * is valid, it fetches the outbound rate from Plivo for each region in use. The result is the sum
 * of the per-number rates, multiplied by the number of messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace pdfMachineMerge
{
    class EstimateSMSCost
    {

        public static object estimate(Config config, int numMessages, string id )
        {
            PhoneNumbers.PhoneNumberUtil pnu = PhoneNumbers.PhoneNumberUtil.GetInstance();

            Grid newGrid = new Grid();

            var emailTemplate = Program.getEmailTemplate(id);

            newGrid.load(emailTemplate.dataSourceFile.Trim(), emailTemplate.dataSheet);
            if (string.IsNullOrEmpty(emailTemplate.sms.phoneField))
            {
                throw new Exception(LANG.t("Need to specify mobile / cell merge field"));
            }
            string phoneField = emailTemplate.sms.phoneField;
            // The column is matched by exact, case-sensitive name equality, taking the first
            // match.
            Col phoneCol = newGrid.cols.Find(c => c.name == phoneField);
            if (phoneCol == null)
            {
                throw new Exception(LANG.t("mobile / cell merge field not found - " ) + phoneField);
            }

            List<string> validNumbers = new List<string>();
            List<string> invalidNumbers = new List<string>();
            HashSet<string> usedCountryCodes = new HashSet<string>();
            List<PhoneNumbers.PhoneNumber> numbersList = new List<PhoneNumbers.PhoneNumber>();

            foreach (var n in phoneCol.rows)
            {
                string num = n.ToString();
                // Blank or whitespace cells are skipped, so they count as neither valid nor
                // invalid.
                if (!String.IsNullOrWhiteSpace(num))
                {
                    PhoneNumbers.PhoneNumber orderedNum = null;
                    try
                    {
                        // Numbers without an international prefix are read against the template's
                        // default country. A parse exception is swallowed, which leaves orderedNum
                        // null so the number lands in the invalid list.
                        orderedNum = pnu.Parse(num, emailTemplate.sms.defaultCountryCode);
                    }
                    catch (Exception)
                    {
                    }
                    if (orderedNum == null || !pnu.IsValidNumber(orderedNum))
                    {
                        invalidNumbers.Add(n.ToString());
                    } else
                    {
                        // The region code is derived from the country calling code, and it is the
                        // key used for both the pricing lookup and the cost map.
                        string cc = pnu.GetRegionCodeForCountryCode(orderedNum.CountryCode);
                        usedCountryCodes.Add(cc);
                        validNumbers.Add(pnu.Format(orderedNum, PhoneNumbers.PhoneNumberFormat.E164));
                        numbersList.Add(orderedNum);

                    }
                }
            }

            //any invalid numbers, none are processed.
            if(invalidNumbers.Count > 0)
            {
                // The invalid entries are joined with "</br>" so each appears on its own line in
                // the message.
                throw new Exception(LANG.t("invalidNums") + string.Join("</br>", invalidNumbers.ToArray()));
            }

            //always include australia as a country code, just in case for some reason we don't get a reply for that number.
            usedCountryCodes.Add("AU");

            Plivo.PlivoApi plivoApi = new Plivo.PlivoApi(config.plivoAuthID, config.plivoAuthToken);
            Dictionary<string, double> countryCodeCostMap = new Dictionary<string, double>();
            //lets get the costs api for these numbers.
            foreach (var countryCode in usedCountryCodes)
            {
                var pricingResult = plivoApi.Pricing.Get(countryCode);
                // The rate string is parsed with the invariant culture so that a value like
                // "0.0055" reads the same under any locale.
                countryCodeCostMap[countryCode] = double.Parse(pricingResult.Message.Outbound.Rate, CultureInfo.InvariantCulture);
            }

            double cost = 0;
            // AU is always added before pricing, so this lookup has a key. It serves as the
            // fallback rate for any region missing from the map.
            double defaultCost = countryCodeCostMap["AU"];
            //foreach message, work out which country it is in and add cost. 
            foreach (var num in numbersList)
            {
                var countryCodeNum = pnu.GetRegionCodeForCountryCode(num.CountryCode);
                double numberCost = countryCodeCostMap.ContainsKey(countryCodeNum) ? countryCodeCostMap[countryCodeNum]: defaultCost;
                cost += numberCost;
            }
            // Example: two AU numbers at 0.05 with numMessages 3 give (0.05 + 0.05) × 3 = 0.3.
            cost = cost * numMessages;
            return new { cost=cost , validNumbers=numbersList.Count};
        }
    }
}
