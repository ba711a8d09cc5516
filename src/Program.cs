/*
 * Runs one pass of a futures alert check, except during a weekly quiet window measured in New York
 * time. It reads lists of CME, ICE and pair instruments from Azure blob storage and scrapes a
 * current price for each from configured web pages. For each instrument it compares that price
 * with the three newest band snapshots in the MySQL futurespredict table. Each band the price
 * reaches within 0.03% adds a "|"-terminated line to one message, which goes to an Azure
 * notification hub and then to Pushover. The static SD2 flag is set from the command line before
 * the check starts, and it picks the query shape and the alert wording. Any exception that escapes
 * the check is mailed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Data;
using System.Configuration;
using System.Net.Mail;
using MySql.Data;
using MySql.Data.MySqlClient;
using PushoverClient;
using Microsoft.Azure.NotificationHubs;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;


namespace Futures5MinuteCheck
{
    class Program
    {
        /// <summary>
        /// Selects the query shape, the band handling and the 2SD banner. Main sets it from the
        /// argument count before CheckMessage runs.
        /// </summary>
        public static Boolean SD2 = false;
        static void Main(string[] args)
        {
            //check time is between 17:01-18:01 new york exchange & Saturday & Sunday<18:01
            DateTime dt1 = DateTime.UtcNow;
            TimeZoneInfo eastZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            // ConvertTimeFromUtc applies the zone's daylight rules, so dt2 is New York wall-clock
            // time all year. This lookup runs before the try block, so if the zone id is not found
            // the run ends without the failure mail.
            DateTime dt2 = TimeZoneInfo.ConvertTimeFromUtc(dt1, eastZone);
            //17:01:01
            TimeSpan span1 = new TimeSpan(17, 1, 1);
            //18:01:01
            TimeSpan span2 = new TimeSpan(18, 1, 1);
            // TimeSpan.Compare returns 1 or -1 here, so both bounds are exclusive. Examples:
            // Tuesday 17:30 returns, Tuesday at exactly 17:01:01 runs, any time on Saturday
            // returns, Sunday 17:00 returns, and Sunday 18:30 runs.
            if ((TimeSpan.Compare(dt2.TimeOfDay, span1) == 1 && TimeSpan.Compare(dt2.TimeOfDay, span2) == -1) || (dt2.DayOfWeek.ToString()=="Saturday" || (dt2.DayOfWeek.ToString()=="Sunday" && TimeSpan.Compare(dt2.TimeOfDay, span2) == -1)))
            {
                // Printing the weekday is the only trace left by a skipped run.
                Console.WriteLine(dt2.DayOfWeek.ToString());
                return;
            }
            // Any argument at all, whatever its value, switches the whole run to 2SD mode.
            if(args.Length>0){
                SD2 = true;
            }


            try
            {
                // Blob, scrape, parse, database and notification hub failures all reach this
                // catch. Pushover errors do not, because CheckMessage catches those itself.
                CheckMessage();
            }
            catch (Exception e)
            {
                // SendMail swallows its own errors, so a failed mail is only printed and the
                // process still exits normally.
                SendMail("Future 10 minute check failed", e.ToString());
                return;
            }
            return;
        }
        static void CheckMessage()
        {
            string message = "";
            //Futures
            message =GetFutures(message);
            if (message != "")
            {
                // The banner is prepended once, before both deliveries, so the hub and Pushover
                // receive the same text.
                if (SD2 && message != "")
                {
                    message = "$$$$$$$$$ 2SD ALERT $$$$$$$$$" + message;
                }
                // This call sits outside the try block. If the hub send throws, the Pushover push
                // is skipped and the exception goes on to Main.
                SendNotification(message);
                
                try
                {
                    // A Pushover failure is only printed, and by this point the hub notification
                    // has already gone out.
                    Pushover po = new Pushover("<pushover-app-token>");
                    po.Push("Future Alert", message, "<pushover-user-key>", "");

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }


            }
            
            return;
        }

        /// <summary>
        /// Looks up a leg name in both lists and returns its whole list line with ",CME" or ",ICE"
        /// appended, or "" when the name is in neither list. Both blobs are downloaded again on
        /// every call. When a name appears more than once the last match wins, and ICE entries are
        /// checked after CME ones. Field 4 of the result is the exchange tag only when the list
        /// line has exactly four fields.
        /// </summary>
        private static String FindFuture(String future){
            List<String> futures = new  List<String>();
            String res = "";
            foreach(String fut in GetFutureNames("futures.txt"))
            {
                futures.Add(fut + ",CME");
            }
            foreach(String fut in GetFutureNames("futures_ice.txt"))
            {
                futures.Add(fut +",ICE");
            }
            for (var index = 0; index < futures.Count; index++)
            {
                // Only field 0 is compared, as an exact, case-sensitive match.
                if (futures[index].Split(',')[0] == future)
                    res = futures[index];
            }
            return res;

        }
        /// <summary>
        /// The CME page path is appended to CmeUrl and the table body is cut out of the page.
        /// ReadXML then returns the row with the highest volume, and item 0 of that row is its
        /// CLOSE column.
        /// </summary>
        static Decimal GetPriceCME(String futureaddress)
        {
            string startUrl = ConfigurationManager.AppSettings["CmeUrl"];
            string pageSource = ScreenScrape(startUrl+futureaddress);
            String tableBody = SectionCapture(pageSource, "<tbody>", "</tbody>", "&");
            var newRow = ReadXML(tableBody, "/tbody", "td", false);

            IList<object> rowInfo = newRow.ItemArray;

            return (decimal)rowInfo[0];
        }
        static Decimal GetPriceICE(String futureaddress)
        {
            string startUrl = ConfigurationManager.AppSettings["QuoteUrl"];
            string pageSource = ScreenScrape(startUrl+futureaddress);

            // Example: for the text itemprop="price" content="81.25"/> the first call returns
            // content="81.25" and the second returns 81.25. If either marker is missing the text
            // is "", and Convert.ToDecimal then throws a FormatException.
            string a = getBetween(pageSource, "itemprop=\"price\"", "/>");
            return Convert.ToDecimal(getBetween(a, "\"", "\""));
        }
        /// <summary>
        /// Builds pair alerts the same way as the pair loop at the end of GetFutures and returns
        /// msg with them appended. It opens and closes its own MySQL connection.
        /// </summary>
        static String GetFutures2(String msg)
        {
            //Get Pair Futures
            
            



            //Check Snapshot
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.AppSettings["MySqlConnection"]);
            conn.Open();

            foreach (String fut in GetFutureNames("futures_pair.txt"))
            {
                String[] names = fut.Split(',');
                string expression = names[2];
                Console.WriteLine(expression);
                foreach (String futname in names[1].Split('|'))
                {
                    String[] naming = FindFuture(futname).Split(',');
                    Decimal pricess = 0;
                    if (naming[4] == "ICE")
                    {
                        pricess = GetPriceICE(naming[2]);
                    }
                    else 
                    {
                        pricess = GetPriceCME(naming[2]);
                    }
                    expression = expression.Replace(futname, pricess.ToString());
                    Console.WriteLine(expression);

                }
                DataTable calcs = new DataTable();
                // DataTable.Compute evaluates the substituted text as a DataColumn expression with
                // no row filter. The result is turned back into text and parsed again as a
                // decimal.
                Decimal pairofprices = Decimal.Parse(calcs.Compute(expression, "").ToString());
                


                string SQL = "";
                if (!SD2)
                {

                    // The digit count goes through int.Parse, so only an integer can reach the SQL
                    // text. The future name is bound as @future.
                    SQL = String.Format("SELECT TRUNCATE(SELL05,{0}) AS SELL1, TRUNCATE(BUY05,{0}) AS BUY1, TRUNCATE(SELL1,{0}) AS SELL2, TRUNCATE(BUY1,{0}) AS BUY2, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;", int.Parse(names[5]));

                }
                else 
                {
                    //SD2
                    SQL = "SELECT SELL1, BUY1, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;";

                }


                MySqlCommand testcommand = new MySqlCommand(SQL, conn);
                testcommand.Parameters.AddWithValue("@future", names[0]);
                MySqlDataReader testreader = testcommand.ExecuteReader();
                while (testreader.Read())
                {
                    Decimal sell = Decimal.Parse(testreader[0].ToString());
                    Decimal buy = Decimal.Parse(testreader[1].ToString());
                    Decimal sell1 = Decimal.Parse(testreader[2].ToString());
                    Decimal buy1 = Decimal.Parse(testreader[3].ToString());
                    


                    if (pairofprices >= sell * (Decimal)0.9997)
                    {
                        if (pairofprices >= sell1 * (Decimal)0.9997)
                        {
                            msg = msg + "$$$$ Period:" + testreader[4].ToString() + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " sell signal at " + sell1 + ", current price is " + pairofprices + ".|";

                        }
                        else
                        {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " sell signal at " + sell + ", current price is " + pairofprices + ".|";

                        }
                    }
                    if (pairofprices <= buy * (Decimal)1.0003)
                    {
                        if (pairofprices <= buy1 * (Decimal)1.0003)
                        {
                            msg = msg + "$$$$ Period:" + testreader[4].ToString() + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " buy signal at " + buy1 + ", current price is " + pairofprices + ".| ";

                        }
                        else {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " buy signal at " + buy + ", current price is " + pairofprices + ".| ";

                        }
                    }

                }
                testreader.Close();
            }

            conn.Close();
            return msg;

        }
        /// <summary>
        /// Takes the running message and returns it with alerts appended for three lists in turn:
        /// CME futures, ICE futures, then pairs. An empty result means no band was reached. Any
        /// exception skips the rest of the lists and propagates to Main.
        /// </summary>
        static String GetFutures(String msg)
        {
            //Get Futures
            //Check Snapshot
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.AppSettings["MySqlConnection"]);
            // A single connection serves every query below. Each reader is closed before the next
            // command runs, because a MySQL connection allows only one open reader at a time.
            conn.Open();
            // futures.txt layout: field 0 is the name and database key, field 2 is the page path,
            // and field 3 is the truncation digits. A blob error from GetFutureNames ends the run.
            foreach (String fut in GetFutureNames("futures.txt"))
            {
                

                string startUrl = ConfigurationManager.AppSettings["CmeUrl"];
                // The page is scraped once per future, before the query, so a single price is
                // compared with all three snapshots.
                string pageSource = ScreenScrape(startUrl + fut.Split(',')[2]);
                String tableBody = SectionCapture(pageSource, "<tbody>", "</tbody>", "&");
                var newRow = ReadXML(tableBody, "/tbody", "td", false);
                

                IList<object> rowInfo = newRow.ItemArray;


                String SQL = "";

                if (!SD2)
                {
                    // Columns are read by position, not by alias. Columns 0 and 1 are the
                    // truncated 05 bands, columns 2 and 3 are the truncated 1 bands, and column 4
                    // is PERIOD. ORDER BY SNAPSHOTDATE DESC with LIMIT 3 keeps the three newest
                    // snapshots, and each one is checked on its own.
                    SQL = String.Format("SELECT TRUNCATE(SELL05,{0}) AS SELL1, TRUNCATE(BUY05,{0}) AS BUY1, TRUNCATE(SELL1,{0}) AS SELL2, TRUNCATE(BUY1,{0}) AS BUY2, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;", int.Parse(fut.Split(',')[3]));
                }
                else
                {
                    // This query has only three columns, with PERIOD at index 2. That is why the
                    // 2D lines read index 2 when SD2 is set.
                    SQL = "SELECT SELL1, BUY1, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;";
                }


                MySqlCommand testcommand = new MySqlCommand(SQL, conn);
                testcommand.Parameters.AddWithValue("@future", fut.Split(',')[0]);

                MySqlDataReader testreader = testcommand.ExecuteReader();
                while (testreader.Read())
                {
                    // Only rows for the name ZB go through parseZB. All other values are parsed as
                    // plain decimals.
                    Decimal sell = fut.Split(',')[0] == "ZB" ? parseZB(testreader[0].ToString()) : Decimal.Parse(testreader[0].ToString());
                    Decimal buy = fut.Split(',')[0] == "ZB" ? parseZB(testreader[1].ToString()) : Decimal.Parse(testreader[1].ToString());
                    // In 2SD mode the second band equals the first, so each inner test below
                    // matches its outer test. The else lines, which read column 4, are therefore
                    // never reached in that mode.
                    Decimal sell1 = SD2 ? sell : fut.Split(',')[0] == "ZB" ? parseZB(testreader[2].ToString()) : Decimal.Parse(testreader[2].ToString());
                    Decimal buy1 = SD2 ? buy : fut.Split(',')[0] == "ZB" ? parseZB(testreader[3].ToString()) : Decimal.Parse(testreader[3].ToString());


                    Decimal price = (decimal)rowInfo[0];
                    Console.WriteLine(fut.Split(',')[0] + " Current price:" + price.ToString());
                    // The price only has to reach 99.97% of the band. With a sell band of 100, any
                    // price from 99.97 up alerts. The 2D line is used instead of the plain one
                    // when the price also reaches 99.97% of the second band.
                    if (price >= sell * (Decimal)0.9997)
                    {
                        if (price >= sell1*(Decimal)0.9997)
                        {
                            msg = msg + "$$$$ Period:" + testreader[SD2 ? 2 : 4].ToString() + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " sell signal at " + sell1 + ", current price is " + price + ".|";

                        }
                        else
                        {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " sell signal at " + sell + ", current price is " + price + ".|";
                        }
                    }
                    // This mirrors the sell test. With a buy band of 50, any price up to 50.015
                    // alerts. Sell and buy are tested separately, so one snapshot can add two
                    // lines.
                    if (price <= buy * (Decimal)1.0003)
                    {
                        if (price <= buy1 * (Decimal)1.0003)
                        {
                            msg = msg + "$$$$ Period:" + testreader[SD2 ? 2 : 4].ToString() + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " buy signal at " + buy1 + ", current price is " + price + ".| ";

                        }
                        else
                        {
                            // Buy lines end in ".| " with a trailing space, while sell lines end
                            // in ".|".
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " buy signal at " + buy + ", current price is " + price + ".| ";
                        }
                    }

                }
                // The reader must be closed before the next command runs on the shared connection.
                testreader.Close();

            }

            //ICE
            foreach (String fut in GetFutureNames("futures_ice.txt"))
            {
                string startUrl = ConfigurationManager.AppSettings["QuoteUrl"];
                string pageSource = ScreenScrape(startUrl + fut.Split(',')[2]);

                // The ICE price is taken the same way as in GetPriceICE, but it stays as text
                // until it is used below.
                String priceText = getBetween(pageSource, "itemprop=\"price\"", "/>");
                priceText = getBetween(priceText, "\"", "\"");

                Console.WriteLine(fut.Split(',')[0] + " Current price:" + priceText);

                String SQL = "";

                if (!SD2)
                {
                    SQL = String.Format("SELECT TRUNCATE(SELL05,{0}) AS SELL1, TRUNCATE(BUY05,{0}) AS BUY1, TRUNCATE(SELL1,{0}) AS SELL2, TRUNCATE(BUY1,{0}) AS BUY2, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;", int.Parse(fut.Split(',')[3]));

                }
                else
                {
                    // In 2SD mode this query returns only two columns: each band is also its 2D band, with no period.
                    SQL = "SELECT SELL05 AS SELL1, BUY05 AS BUY1 FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;";

                }


                MySqlCommand testcommand = new MySqlCommand(SQL, conn);
                testcommand.Parameters.AddWithValue("@future", fut.Split(',')[0]);

                MySqlDataReader testreader = testcommand.ExecuteReader();
                while (testreader.Read())
                {
                    Decimal sell = fut.Split(',')[0] == "ZB" ? parseZB(testreader[0].ToString()) : Decimal.Parse(testreader[0].ToString());
                    Decimal buy = fut.Split(',')[0] == "ZB" ? parseZB(testreader[1].ToString()) : Decimal.Parse(testreader[1].ToString());
                    Decimal sell1 = SD2 ? sell : fut.Split(',')[0] == "ZB" ? parseZB(testreader[2].ToString()) : Decimal.Parse(testreader[2].ToString());
                    Decimal buy1 = SD2 ? buy : fut.Split(',')[0] == "ZB" ? parseZB(testreader[3].ToString()) : Decimal.Parse(testreader[3].ToString());


                    // The text is parsed inside the loop, so empty or unreadable price text throws
                    // only when the future has at least one snapshot row. The FormatException then
                    // ends the run.
                    Decimal price = Decimal.Parse(priceText);
                    if (price >= sell * (Decimal)0.9997)
                    {
                        if (price >= sell1 * (Decimal)0.9997)
                        {
                            // The 2SD query for ICE has no period column, so these lines carry an
                            // empty period.
                            msg = msg + "$$$$ Period:" + (SD2 ? "" : testreader[4].ToString()) + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " sell signal at " + sell1 + ", current price is " + price + ".|";

                        }
                        else
                        {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " sell signal at " + sell + ", current price is " + price + ".|";

                        }
                    }
                    if (price <= buy * (Decimal)1.0003)
                    {
                        if (price <= buy1 * (Decimal)1.0003)
                        {
                            msg = msg + "$$$$ Period:" + (SD2 ? "" : testreader[4].ToString()) + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " buy signal at " + buy1 + ", current price is " + price + ".| ";

                        }
                        else
                        {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " buy signal at " + buy + ", current price is " + price + ".| ";

                        }
                    }

                }
                testreader.Close();

            }
            //Get Pair Futures

            foreach (String fut in GetFutureNames("futures_pair.txt"))
            {
                // A pair line is laid out as follows: field 0 is the database key and the name
                // shown in alerts, field 1 holds the '|'-separated leg names, field 2 is the
                // arithmetic expression, and field 5 is the truncation digits.
                String[] names = fut.Split(',');
                string expression = names[2];
                Console.WriteLine(expression);
                foreach (String futname in names[1].Split('|'))
                {
                    // Each leg costs two blob downloads in FindFuture plus one page scrape, and
                    // this is repeated for every pair line.
                    String[] naming = FindFuture(futname).Split(',');
                    Decimal pricess = 0;
                    if (naming[4] == "ICE")
                    {
                        pricess = GetPriceICE(naming[2]);
                    }
                    else
                    {
                        pricess = GetPriceCME(naming[2]);
                    }
                    // Example: the expression "CL-BZ" with legs CL|BZ at 80.50 and 84.20 becomes
                    // "80.50-84.20", which Compute turns into about -3.7. Replace swaps every
                    // occurrence, so a leg name found inside another leg name or elsewhere in the
                    // expression is replaced there too. The order of legs in field 1 then matters.
                    expression = expression.Replace(futname, pricess.ToString());
                    Console.WriteLine(expression);

                }
                DataTable calcs = new DataTable();
                Decimal pairofprices = Decimal.Parse(calcs.Compute(expression, "").ToString());



                string SQL = "";


                if (!SD2)
                {
                    SQL = String.Format("SELECT TRUNCATE(SELL05,{0}) AS SELL1, TRUNCATE(BUY05,{0}) AS BUY1, TRUNCATE(SELL1,{0}) AS SELL2, TRUNCATE(BUY1,{0}) AS BUY2, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;", int.Parse(names[5]));

                }
                else
                {
                    //SD2
                    SQL = "SELECT SELL1, BUY1, PERIOD FROM futurespredict WHERE future = @future ORDER BY SNAPSHOTDATE DESC LIMIT 3;";

                }
                MySqlCommand testcommand = new MySqlCommand(SQL, conn);
                testcommand.Parameters.AddWithValue("@future", names[0]);
                MySqlDataReader testreader = testcommand.ExecuteReader();
                while (testreader.Read())
                {
                    Decimal sell = Decimal.Parse(testreader[0].ToString());
                    Decimal buy = Decimal.Parse(testreader[1].ToString());
                    // As in the single-future loops, 2SD mode makes the second band equal the
                    // first, so only the 2D branches can run.
                    Decimal sell1 = SD2 ? sell : Decimal.Parse(testreader[2].ToString());
                    Decimal buy1 = SD2 ? buy : Decimal.Parse(testreader[3].ToString());



                    if (pairofprices >= sell * (Decimal)0.9997)
                    {
                        if (pairofprices >= sell1 * (Decimal)0.9997)
                        {
                            msg = msg + "$$$$ Period:" + testreader[SD2 ? 2 : 4].ToString() + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " sell signal at " + sell1 + ", current price is " + pairofprices + ".|";

                        }
                        else
                        {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " sell signal at " + sell + ", current price is " + pairofprices + ".|";

                        }
                    }
                    if (pairofprices <= buy * (Decimal)1.0003)
                    {
                        if (pairofprices <= buy1 * (Decimal)1.0003)
                        {
                            msg = msg + "$$$$ Period:" + testreader[SD2 ? 2 : 4].ToString() + " 2D ALERT$$$$$  " + fut.Split(',')[0] + " buy signal at " + buy1 + ", current price is " + pairofprices + ".| ";

                        }
                        else
                        {
                            msg = msg + "Period:" + testreader[4].ToString() + " " + fut.Split(',')[0] + " buy signal at " + buy + ", current price is " + pairofprices + ".| ";

                        }
                    }

                }
                testreader.Close();
            }
            conn.Close();
            return msg;

        }

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it, or "" when
        /// either marker is absent. Example: getBetween("a\"1.5\"b", "\"", "\"") returns "1.5",
        /// because the search for the end starts after the first quote.
        /// </summary>
        public static String getBetween(String strSource, String strStart, String strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                End = strSource.IndexOf(strEnd, Start);
                // If strEnd occurs only before the first strStart, End is -1 and Substring throws
                // an ArgumentOutOfRangeException.
                return strSource.Substring(Start, End - Start);
            }

            return "";
        }
        //Azure SendNotification
        private static void SendNotification(String msg)
        {
            Console.WriteLine(msg);

            // Android
            var hub = NotificationHubClient
            .CreateClientFromConnectionString("Endpoint=sb://<namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<shared-access-key>", "<hub-name>");

            // The payload carries the alert text in data.message of a GCM native notification.
            var androidNotificationPayload = "{\"data\":{\"message\":\"" + msg + "\"}}";

            // Wait blocks until the send finishes. A failure arrives as an AggregateException,
            // which passes through CheckMessage to Main.
            hub.SendGcmNativeNotificationAsync(androidNotificationPayload).Wait();
        }
        private static decimal parseZB(string value)
        {
            // The digits after the point are read as 32nds. Example: 115.16 gives 115 + 0.16 × 100
            // / 32 = 115 + 16/32 = 115.5.
            return (Math.Floor(Decimal.Parse(value)) + ((Decimal.Parse(value) - Math.Floor(Decimal.Parse(value))) * 100) / 32);
        }
        /// <summary>
        /// Parses the captured table body as XML and turns each child element of the root that
        /// reaches its tenth child node into one DataTable row. It then returns the row with the
        /// highest volume.
        /// </summary>
        private static DataRow ReadXML(String readText, string SelectNodes, string Values, bool CheckValues)
        {

            DataTable dt = new DataTable();
            dt.Columns.Add("CLOSE", typeof(decimal));
            dt.Columns.Add("SETTLE", typeof(decimal));
            dt.Columns.Add("OPEN", typeof(decimal));
            dt.Columns.Add("LOW", typeof(decimal));
            dt.Columns.Add("HIGH", typeof(decimal));
            dt.Columns.Add("VOLUME", typeof(Int32));

            XmlDocument doc = new XmlDocument();
            // Setting no resolver stops LoadXml from fetching any external resource while it
            // parses.
            doc.XmlResolver = null;

            // LoadXml throws an XmlException on text that is not well-formed, such as an
            // undeclared entity. That is why the caller strips "&" before this point.
            doc.LoadXml(readText);

            //READ XML
            doc.DocumentElement.SelectNodes(SelectNodes);


            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {

                //ROW NUMBER
                int loopCell = 0;


                //COLUMN NUMBER
                int NewColumnNo = 0;

                // The values are reset for each row, so a cell that is not read stays 0.
                Decimal[] values = new Decimal[6];

                foreach (XmlNode subnode in node)
                {

                    // loopCell advances for every child node, td or not. When every child is a td,
                    // positions 3, 5, 6, 7, 8 and 9 land in CLOSE, SETTLE, OPEN, LOW, HIGH and
                    // VOLUME in that order.
                    if (subnode.Name == "td")
                    {
                        //ONLY CELLS THAT ARE IN CLOSE, HIGH, LOW, OPEN & VOLUME
                        if (loopCell == 8 || loopCell == 7 || loopCell == 3 || loopCell == 6 || loopCell == 5 || loopCell == 9)
                        {

                            //READ THE ACTUAL CELL
                            string InnerText = subnode.InnerText;

                            if (loopCell == 8 || loopCell == 7 || loopCell == 3 || loopCell == 6 || loopCell == 5)
                            {
                                // Handles quotes written in 32nds. "115&#39;16" reaches this point
                                // as "115#39;16", since "&" was already removed. Dropping "#39"
                                // leaves "115;16", which gives 115 + 16/32 = 115.5.
                                string[] parsed = InnerText.Replace("#39", "").Split(';');

                                //HANDLE VALUES 
                                if (parsed.Count() > 1)
                                {
                                    try
                                    {
                                        values[NewColumnNo] = int.Parse(parsed[0]) + decimal.Parse(parsed[1]) / 32;
                                    }
                                    catch (System.Exception)
                                    {
                                        values[NewColumnNo] = 0;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Thousands separators are removed, so "1,234.50" becomes
                                        // 1234.50. Non-numeric text, such as a dash, becomes 0.
                                        values[NewColumnNo] = decimal.Parse(InnerText.Replace(",", ""));
                                    }
                                    catch (System.Exception)
                                    {
                                        values[NewColumnNo] = 0;
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // A volume that cannot be parsed becomes 0, and that row still
                                    // takes part in the maximum.
                                    values[NewColumnNo] = int.Parse(InnerText.Replace(",", ""));
                                }
                                catch (System.Exception)
                                {
                                    values[NewColumnNo] = 0;
                                }
                            }

                            //ROW END AND NEW ROW
                            if (loopCell == 9)
                            {
                                // A row is added only once position 9 is reached, so rows with
                                // fewer child nodes are dropped.
                                dt.Rows.Add(values[0], values[1], values[2], values[3], values[4], values[5]);
                            }

                            //ADVANCE COLUMN NUMBER
                            NewColumnNo = NewColumnNo + 1;
                        }

                    }
                    //ADVANCE LOOP NUMBER
                    loopCell = loopCell + 1;
                }//LOOP NODEs


            } //READ NEXT NODE

            return FindMaxVolume(dt);
        }
        private static DataRow FindMaxVolume(DataTable dt)
        {
            // Select with an aggregate returns every row that shares the highest VOLUME, and on a
            // tie the first one is taken. An empty table gives an empty array, and dr[0] then
            // throws an IndexOutOfRangeException.
            DataRow[] dr = dt.Select("VOLUME = MAX(VOLUME)");

            return dr[0];


        }
        public static String ScreenScrape(String url)
        {

            //Screen Scrape
            var webClient = new WebClient();
            // DownloadString blocks until the whole page is read and throws a WebException on a
            // network or HTTP failure.
            string pageSource = webClient.DownloadString(url);

            return pageSource;
        }
        /// <summary>
        /// Keeps the lines from the first one containing StartString to the last one containing
        /// EndString, inclusive. It drops blank lines and deletes every '|'-separated piece of
        /// RemoveString. A marker that is not found leaves its index at 0. If the start is found on
        /// a later line and the end is missing, the loop runs zero times and the result is "".
        /// </summary>
        private static String SectionCapture(String Page, String StartString, String EndString, String RemoveString)
        {

            int startrow = 0;
            int endrow = 0;
            Boolean firstrow = true;
            List<String> resultList = new List<String>();
            List<String> list = Page.Split('\n').ToList();

            for (int i = 0; i < list.Count(); i++)
            {
                if (list[i].Contains(StartString))
                {
                    if (firstrow)
                    {
                        startrow = i;
                        firstrow = false;
                    }
                }
                if (list[i].Contains(EndString))
                {

                    endrow = i;

                }
            }

            for (int i = startrow; i <= endrow; i++)
            {
                // A line made only of tabs or only of spaces is dropped. Mixed whitespace and a
                // trailing "\r" are kept.
                if (list[i].Replace("\t", "").Length > 0 && list[i].Replace(" ", "").Length > 0)
                {
                    String x = list[i];
                    if (RemoveString.Split('|').Count() > 0)
                    {
                        foreach (String y in RemoveString.Split('|'))
                        {
                            // With "&" as the piece, every ampersand goes, so an HTML entity such
                            // as &nbsp; turns into plain text and no longer breaks LoadXml.
                            x = x.Replace(y, "");
                        }
                    }
                    resultList.Add(x);
                }
            }

            return String.Join("\n", resultList.ToArray());
        }
        private static void SendMail(String subjectline, String msg)
        {
            // The settings parsing is inside the try too, so a missing or invalid SmtpPort or
            // SmtpEnableSsl is only printed, like a send failure.
            try
            {
                SmtpClient smtp = new SmtpClient();
                smtp.Host = ConfigurationManager.AppSettings["SmtpHost"];
                smtp.Port = int.Parse(ConfigurationManager.AppSettings["SmtpPort"]);
                smtp.EnableSsl = bool.Parse(ConfigurationManager.AppSettings["SmtpEnableSsl"]);
                // The timeout is in milliseconds, so a send that takes longer than ten seconds
                // fails and is only printed.
                smtp.Timeout = 10000;
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new NetworkCredential("alerts@mail.example", "<smtp-password>");

                MailMessage message = new MailMessage();
                message.From = new MailAddress("alerts@mail.example", "Futures Alerts");

                // A comma-separated string added this way gives two recipients.
                message.To.Add("trader@mail.example,alerts@mail.example");

                message.Subject = subjectline;
                message.Body = msg;
                message.BodyEncoding = Encoding.UTF8;

                smtp.Send(message);

            }
            catch (Exception e)
            { Console.WriteLine(e.Message); }

            return;
        }

        /// <summary>
        /// Reads one list blob from the "stock" container and splits it on CRLF or LF. A trailing
        /// newline yields an empty last entry. Any failure is printed and thrown on to the caller.
        /// </summary>
        private static String[] GetFutureNames(String BlobName)
        {
            // The connection string is parsed before the try block, so a bad value throws without
            // the "Error - " line but still ends the run.
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(ConfigurationManager.AppSettings["StorageConnection"]);
            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
            try
            {
                CloudBlobContainer container = blobClient.GetContainerReference("stock");
                CloudBlockBlob blob = container.GetBlockBlobReference(BlobName);
                string text;
                using (var memoryStream = new MemoryStream())
                {
                    // Wait blocks the thread. A download failure arrives as an AggregateException,
                    // which is printed and rethrown unchanged.
                    blob.DownloadToStreamAsync(memoryStream).Wait();
                    text = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
                }
                List<String> list = new List<String>();
                int i = 0;
                // The text is split again on every pass, but the pieces are the same each time, so
                // the list ends up holding every piece, empty ones included.
                while (i < text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).Count())
                {
                    list.Add(text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None)[i]);
                    i++;
                }
                return list.ToArray();



            }
            catch (Exception e)
            {
                Console.WriteLine("Error - " + e.Message);
                throw;

            }
        }
    }
}
