using System;
using System.Linq;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using System.Globalization;
namespace Privivia.ObdeRex.Controls
{
   public static class DateTimeFormater
    {
        /// <summary>
        /// method to validate the date return only the valid date 
        /// </summary>
        /// <param name="dateTimeString"></param>
        /// <returns></returns>
        public static string VerifyDateTime(string dateTimeString)
        {
            // The culture is read from the UI settings on each call. Parsing follows it, but
            // ToShortDateString below formats with the thread's current culture.
            string culture = IoC.Get<ISystemSettings>().UiCulture.Name;
            // A null input throws here. An empty input matches no case and returns "".
            int length = dateTimeString.Length;
            var firstHalf = "";
            var secondHalf = "";
            var thirdHalf = "";
            string result = "";
            //truncate the time if datetime string contains both adte ans etime
            if (dateTimeString.Contains(" "))
            {
                // Keeps only the date part, so "12/15/2011 10:30" becomes "12/15/2011". The length
                // is re-read so the switch sees the shortened text.
                dateTimeString = dateTimeString.Split(' ')[0];
                length = dateTimeString.Length;
            }

            // All DateTime.Parse calls use this provider, so field order and two-digit years are
            // read per the UI culture.
            System.IFormatProvider dateTimeFormat =
                                new System.Globalization.CultureInfo(culture).
                                DateTimeFormat;


            //Comparing the culture since for en-US culture the 12/12/2011 date format is used and 
            //for ohter culture that is used in the application 12.12.2011 hyphen is used a s a 
            //date time separator
            if (culture.Contains("en-US"))
            {

                // Culture names containing "en-US" take this slash branch. Only lengths 4, 6, 8, 9
                // and 10 give output; any other length returns "". DateTime.Parse throws
                // FormatException when the split digits are not a valid date.
                switch (length)
                {
                    //31/12+2 digit year
                    case 4:
                        // Four digits split as one digit, one digit, then a two-digit year, so
                        // "1225" becomes "1/2/25".
                        firstHalf = dateTimeString.Substring(0, 1);
                        secondHalf = dateTimeString.Substring(1, 1);
                        thirdHalf = dateTimeString.Substring(2, 2);
                        dateTimeString = firstHalf + "/" + secondHalf + "/" + thirdHalf;
                        var date = DateTime.Parse(dateTimeString, dateTimeFormat);
                        result = date.ToShortDateString();
                        break;
                    //31122011
                    case 6:
                        {
                            //Check if the date is valid else try adding the hypen by 

                            if (dateTimeString.Contains("/"))
                            {
                                // Six characters that already contain "/" are returned unchanged,
                                // e.g. "1/2/11", without parsing.
                                result = dateTimeString;
                            }
                            else
                            {
                                // "121511" becomes "12/15/11".
                                firstHalf = dateTimeString.Substring(0, 2);
                                secondHalf = dateTimeString.Substring(2, 2);
                                thirdHalf = dateTimeString.Substring(4, 2);
                                dateTimeString = firstHalf + "/" + secondHalf + "/" + thirdHalf;
                                var dateTime = DateTime.Parse(dateTimeString, dateTimeFormat);
                                result = dateTime.ToShortDateString();

                            }
                        }

                        break;
                    //31122011 + 4 digit year
                    case 8:
                        {
                            //Check if the date is valid else try adding the hypen by 

                            if (dateTimeString.Contains("/"))
                            {
                                result = dateTimeString;
                            }
                            else
                            {
                                // "12152011" becomes "12/15/2011".
                                firstHalf = dateTimeString.Substring(0, 2);
                                secondHalf = dateTimeString.Substring(2, 2);
                                thirdHalf = dateTimeString.Substring(4, 4);
                                dateTimeString = firstHalf + "/" + secondHalf + "/" + thirdHalf;
                                var dateTime = DateTime.Parse(dateTimeString, dateTimeFormat);
                                result = dateTime.ToShortDateString();

                            }
                        }

                        break;

                    //12/12/1212 format
                    case 9:
                        // Nine or ten characters pass through unparsed only if they contain the
                        // separator.
                        if (dateTimeString.Contains("/"))
                            result = dateTimeString;
                        break;
                    //12/12/12121 
                    case 10:
                        if (dateTimeString.Contains("/"))
                            result = dateTimeString;
                        break;

                }
            }
            else
            {
                // The separator defaults to the culture's own. A '.' or '-' in the input overrides
                // it, and '-' wins when both appear.
                var hypHen = new System.Globalization.CultureInfo(culture).DateTimeFormat.DateSeparator;
                if (dateTimeString.Contains('.'))
                    hypHen = ".";
                if (dateTimeString.Contains('-'))
                    hypHen = "-";


                switch (length)
                {
                    case 4:
                        // Same digit split as the en-US branch, joined with the chosen separator.
                        // With "." as separator, "1225" becomes "1.2.25", read in the culture's
                        // field order.
                        firstHalf = dateTimeString.Substring(0, 1);
                        secondHalf = dateTimeString.Substring(1, 1);
                        thirdHalf = dateTimeString.Substring(2, 2);
                        dateTimeString = firstHalf + hypHen + secondHalf + hypHen + thirdHalf;
                        var date = DateTime.Parse(dateTimeString, dateTimeFormat);
                        result = date.ToShortDateString();
                        break;

                    case 6:
                        {
                            //Check if the date is valid else try adding the hypen by 

                            if (dateTimeString.Contains(hypHen))
                            {
                                result = dateTimeString;
                            }
                            else
                            {
                                firstHalf = dateTimeString.Substring(0, 2);
                                secondHalf = dateTimeString.Substring(2, 2);
                                thirdHalf = dateTimeString.Substring(4, 2);
                                dateTimeString = firstHalf + hypHen + secondHalf + hypHen + thirdHalf;
                                var dateTime = DateTime.Parse(dateTimeString, dateTimeFormat);
                                result = dateTime.ToShortDateString();
                            }
                        }

                        break;
                    case 8:
                        {
                            //Check if the date is valid else try adding the hypen by 

                            if (dateTimeString.Contains(hypHen))
                            {
                                result = dateTimeString;
                            }
                            else
                            {
                                firstHalf = dateTimeString.Substring(0, 2);
                                secondHalf = dateTimeString.Substring(2, 2);
                                thirdHalf = dateTimeString.Substring(4, 4);
                                dateTimeString = firstHalf + hypHen + secondHalf + hypHen + thirdHalf;
                                var dateTime = DateTime.Parse(dateTimeString, dateTimeFormat);
                                result = dateTime.ToShortDateString();

                            }
                        }

                        break;
                    case 9:
                        if (dateTimeString.Contains(hypHen))
                            result = dateTimeString;
                        break;
                    case 10:
                        if (dateTimeString.Contains(hypHen))
                            result = dateTimeString;
                        break;
                }

            }
            
            return result;
        }
    }
}
