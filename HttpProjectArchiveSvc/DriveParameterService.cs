/*
 * Reads and writes drive parameters over HTTP on port 8080. It builds GET URLs against the drive's
 * web server and parses the JSON replies with JavaScriptSerializer. Tags are offset before they
 * are sent: plus 20000 to ask for a parameter's name and type, plus 10000 to ask for its value.
 * Single-tag methods return an invalid-parameter placeholder on failure, while bulk value reads
 * split the tags into batches of 30 per request. The body of each request is read by GetResponse,
 * which turns any failure into an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using ProjectArchiveSvc;

namespace HttpProjectArchiveSvc
{
	public class DriveParameterService : IDriveParameterService3, IDriveParameterService2, IDriveParameterService1, IDriveParameterService
    {
        /// <summary>
        /// {0} is the drive address and {1} is the tag. For example, a name lookup for tag 42 asks
        /// for get_params.json?n0=20042 on the drive's z: disk.
        /// </summary>
        private string GET_PARAMETER_INFO_JSON = "http://{0}:8080/" + driveDisk + ":/get_params.json?n0={1}";
        private string GET_PARAMETERS_INFO_JSON = "http://{0}:8080/" + driveDisk + ":/get_params.json?{1}";
        private string SET_PARAMETER_VALUE = "http://{0}:8080/" + driveDisk + ":/restricted/parameters.act?V{1}={2}";
        private string GET_DRIVE_MENUS = "http://{0}:8080/" + driveDisk + ":/menus.xml";

        private const string driveDisk = "z";
        private const int MAX_NO_PARAMS_PER_REQUEST = 30;
        /// <summary>
        /// GetAllParameters scans both ranges. Each pair is read as start and end, though the two
        /// are turned into counts differently there.
        /// </summary>
        private const int RANGE1START = 0, RANGE1END = 2149, RANGE2START = 3000, RANGE2END = 3300;

        /// <summary>
        /// Maps the numeric type code sent by the drive to a type name. A code not listed here,
        /// such as "9", is left as the raw number.
        /// </summary>
        protected Dictionary<string, string> typeDictionary = new Dictionary<string, string>()
        {
            {"0", "REAL"},
            {"1", "BOOL"},
            {"2", "SINT"},
            {"3", "INT"},
            {"4", "DINT"},
            {"5", "USINT"},
            {"6", "UINT"},
            {"7", "UDINT"},
            {"8", "BYTE"},
            {"10", "DWORD"},
            {"12", "STRING"},
            {"13", "ENUM"},
            {"14", "WORD"},
            {"16", "TIME"},
            {"17", "TIME_OF_DAY"},
            {"18", "DATE"},
            {"19", "DATE_AND_TIME"}
        };

        public virtual XmlDocument GetDriveMenus(IPAddress ipaddress)
        {
            var retDoc = new XmlDocument();

            try
            {
                // Any failure below, including a network or XML error, leaves the empty document
                // that is returned at the end.
                HttpWebRequest request = HttpFactory.CreateGet(new Uri(String.Format(GET_DRIVE_MENUS, ipaddress.ToString())));

                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse()) {
                    Stream menuStream = webResponse.GetResponseStream();
                    StreamReader menuReader = new StreamReader(menuStream);

                    string responseStr = menuReader.ReadToEnd ();


                    //remove ampersand
                    responseStr = responseStr.Replace("&","");

                    // some characters are valid ( don't separate xml node ) when single quote ''' is used to enclose value

                responseStr =    responseStr.Replace("'","###");
                // The attribute delimiters are the double quotes after an equals sign and before
                // ?, space, / or >; these are turned into single quotes here and below.
                responseStr =    responseStr.Replace("=\"","='");

                responseStr =    responseStr.Replace("\"?","'?");
                responseStr =    responseStr.Replace("\" ","' ");
                responseStr =    responseStr.Replace("\"/","'/");
                responseStr =    responseStr.Replace("\">","'>");


                // Any double quote left is inside a value and is dropped. For example,
                // label="5"in" becomes label='5in'.
                responseStr =    responseStr.Replace("\"","");

                // The delimiters go back to double quotes. This must happen before the
                // placeholders below are restored, or the apostrophes would become delimiters as
                // well.
                responseStr =    responseStr.Replace("'","\"");

                // Restores the original apostrophes. For example, label="Drive's" goes through
                // label='Drive###s' and comes back as label="Drive's".
                responseStr =    responseStr.Replace("###","'");





                    menuReader.Close ();
                    menuStream.Close ();


                    MemoryStream ms = new MemoryStream ();
                    // UTF-8, which the reader below takes by default, keeps the non-ASCII characters
                    // of the menu text.
                    byte[] browserBytes = System.Text.Encoding.UTF8.GetBytes (responseStr);
                    ms.Write (browserBytes, 0, browserBytes.Length);
                    ms.Position = 0;
                    StreamReader browserReader = new StreamReader (ms);
                    // Parsing from a reader over the rewritten text, rather than the raw stream,
                    // means the XML parser only ever sees the rewritten quoting.
                    retDoc.Load (browserReader);

                    browserReader.Close ();

                    menuStream.Close ();
                }
            }
            catch{}
            return retDoc;
        }

	    #region IDriveParameterService Members

		public List<string> GetEnumParameterValues (IPAddress ipaddress, long tag)
		{
			// On failure this is the EnumValues of the invalid-parameter placeholder.
			return GetParameterNameInfo(ipaddress, tag).EnumValues;
        }

        public string GetParameterName(IPAddress ipaddress, long tag)
        {
            return GetParameterNameInfo(ipaddress, tag).Name;
        }

        public Dictionary<long, string> GetAllParameterNames(IPAddress ipaddress)
        {
            var allParams = new Dictionary<long, string>();
            foreach (IParameterNameInfo param in GetAllParameters(ipaddress).ParameterList)
            {
                // Dictionary.Add throws if two entries share a PNO, and that exception reaches the
                // caller.
                allParams.Add(param.PNO, param.Name);
            }

            return allParams;

        }

        public object GetParameterValue(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo valueInfo = GetParameterValueInfo(ipaddress, tag);
            // A missing value is returned as an empty string rather than null, here and in the
            // sibling getters.
            if(valueInfo.Value == null)
            {
                return String.Empty;
            }
            else
            {
                return valueInfo.Value;
            }
        }

        public object GetEnumParameterValueInEnglish(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo2 valueInfo = GetParameterValueInfo(ipaddress, tag) as IParameterValueInfo2;

            // The English text replaces Value on the returned object itself. A null result of the
            // cast would throw here.
            if(valueInfo.Eng != null)
            {
                valueInfo.Value = valueInfo.Eng;
            }

            if(valueInfo.Value == null)
            {
                return String.Empty;
            }
            else
            {
                return valueInfo.Value;
            }
        }

        public object GetParameterValueWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp)
        {
            IParameterValueInfo1 valueInfo = GetParameterValueInfoWithTimeStamp(ipaddress, tag);
            // The time stamp is copied out before the null check, so it is set even when the value
            // comes back empty.
            timeStamp = valueInfo.Time_Stamp;
            if(valueInfo.Value == null)
            {
                return String.Empty;
            }
            else
            {
                return valueInfo.Value;
            }
        }

        public object GetEnumParameterValueInEnglishWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp)
        {
            IParameterValueInfo2 valueInfo = GetParameterValueInfo(ipaddress, tag) as IParameterValueInfo2;

            if(valueInfo.Eng != null)
            {
                valueInfo.Value = valueInfo.Eng;
            }

            // The time stamp is taken from the plain value lookup made above.
            timeStamp = valueInfo.Time_Stamp;
            if(valueInfo.Value == null)
            {
                return String.Empty;
            }
            else
            {
                return valueInfo.Value;
            }
        }


        public virtual IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag)
        {
            try
            {
                // Tags below 5000 are real drive parameters and are looked up over HTTP. Tags in
                // 5001 to 9999 and above 10000 get a made-up name with no request at all. Tags of
                // exactly 5000 and 10000 fall through to the invalid placeholder.
                if (tag < 5000)
                {
                    HttpWebRequest request = HttpFactory.CreateGet(new Uri(String.Format(GET_PARAMETER_INFO_JSON, ipaddress.ToString(), (tag + 20000).ToString())));

                    string response = GetResponse (request);

                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer ();
                    var paramCol = serializer.Deserialize<ParameterNameInfoCollection> (response);

                    // Reads the first entry before paramCol is checked for null. Any exception
                    // here, such as one from an empty reply, is caught and yields the invalid
                    // placeholder.
                    if (this.typeDictionary.ContainsKey (paramCol.Parameters [0].Type))
                    {
                        paramCol.Parameters [0].Type = this.typeDictionary [paramCol.Parameters [0].Type];
                    }

                    return paramCol == null ? ParameterNameInfoCollection.GetInvalidParameter (tag) : paramCol.Parameters [0];
                }
				else if( tag > 5000 && tag < 10000 )
                {
                    // For example, tag 6001 is named "Scope Var 6001", with the fixed unit text
                    // "units".
                    return new ParameterNameInfo { Name="Scope Var " + tag.ToString(), PNO=tag, Units="units" };
                }
				else if( tag > 10000 )
                {
                    return new ParameterNameInfo { Name="Symbol Var " + tag.ToString(), PNO=tag, Units="units" };
                }
            }
            catch { }
            return ParameterNameInfoCollection.GetInvalidParameter(tag);
        }

        public IParameterValueInfo GetParameterValueInfo(IPAddress ipaddress, long tag)
        {
            try
            {
                // Value lookups use the 10000 offset, so tag 42 is asked for as n0=10042.
                HttpWebRequest request = HttpFactory.CreateGet(new Uri(String.Format(GET_PARAMETER_INFO_JSON, ipaddress.ToString(), (tag + 10000).ToString())));

                string response = GetResponse(request);

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var paramCol = serializer.Deserialize<ParameterValueInfoCollection>(response);

                return paramCol == null ? ParameterValueInfoCollection.GetInvalidParameter(tag) : paramCol.Parameters[0];
            }
            catch { }
            return ParameterValueInfoCollection.GetInvalidParameter(tag);
        }

        public IParameterValueInfo GetEnumParameterValueInfoInEnglish(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo2 valueInfo = GetParameterValueInfo(ipaddress, tag) as IParameterValueInfo2;

            if(valueInfo.Eng != null)
            {
                valueInfo.Value = valueInfo.Eng;
            }

            return valueInfo;
        }

        public void SetParameterValue(IPAddress ipaddress, long tag, string value)
        {
            try
            {
                // The value is URL-encoded into the query string. Every error, including an HTTP
                // failure, is ignored.
                HttpWebRequest request = HttpFactory.CreateGet(new Uri(String.Format(SET_PARAMETER_VALUE, ipaddress.ToString(), tag.ToString(), Uri.EscapeDataString(value))));
                GetResponse(request);
            }
            catch {}
        }

        public IParameterValueInfo1 GetParameterValueInfoWithTimeStamp(IPAddress ipaddress, long tag)
        {
            try
            {
                // This sends the same request as GetParameterValueInfo. The time stamp is whatever
                // the deserialized value entry carries.
                HttpWebRequest request = HttpFactory.CreateGet(new Uri(String.Format(GET_PARAMETER_INFO_JSON, ipaddress.ToString(), (tag + 10000).ToString())));

                string response = GetResponse(request);

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var paramCol = serializer.Deserialize<ParameterValueInfoCollection>(response);

                return paramCol == null ? ParameterValueInfoCollection.GetInvalidParameter(tag) : paramCol.Parameters[0];
            }
            catch { }
            return ParameterValueInfoCollection.GetInvalidParameter(tag);
        }

        public IParameterValueInfo1 GetEnumParameterValueInfoInEnglishWithTimeStamp(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo2 valueInfo = GetParameterValueInfoWithTimeStamp(ipaddress, tag) as IParameterValueInfo2;

            if(valueInfo.Eng != null)
            {
                valueInfo.Value = valueInfo.Eng;
            }

            return  valueInfo;
        }

        public IParameterNameInfoCollection GetAllParameters(IPAddress ipaddress)
        {
            var collection = new ParameterNameInfoCollection();

            // Range takes a start and a count, so this gives the 2149 tags 0 through 2148.
            var tagList1 = Enumerable.Range(RANGE1START, RANGE1END).ToList().ConvertAll(r => (long)r);
            // This gives the 300 tags 3000 through 3299. Together with the first range, that makes
            // 2449 separate requests through GetParameterNameInfos.
            var tagList2 = Enumerable.Range(RANGE2START, RANGE2END - RANGE2START).ToList().ConvertAll(r => (long)r);

            var retCol1 = GetParameterNameInfos(ipaddress, tagList1);
            var retCol2 = GetParameterNameInfos(ipaddress, tagList2);

            collection.AddParameters(retCol1.ParameterList);
            collection.AddParameters(retCol2.ParameterList);

            return collection;
        }

        public IParameterNameInfoCollection GetParameterNameInfos(IPAddress ipaddress, List<long> tagList)
        {
            IParameterNameInfoCollection collection = new ParameterNameInfoCollection();

            //'sequential calls are more robust for larger lists, but slower
            for(int i=0; i<tagList.Count; i++)
            {
                long tag = tagList[i];
                // One HTTP request is made per tag, and the entries keep the order of tagList. A
                // failed tag still adds its invalid placeholder.
                var paramInfo = GetParameterNameInfo (ipaddress, tag) as IParameterNameInfo1;
                collection.ParameterList.Add (paramInfo);
            }

            return collection;
        }

        public IParameterValueInfoCollection GetParameterValueInfos(IPAddress ipaddress, List<long> tagList)
        {
            return GetParameterValueInfosBase(ipaddress, tagList, false);
        }

        public IParameterValueInfoCollection GetParameterValueInfosWithTimeStamp(IPAddress ipaddress, List<long> tagList)
        {
            return GetParameterValueInfosBase(ipaddress, tagList, true);
        }

        private IParameterValueInfoCollection GetParameterValueInfosBase(IPAddress ipaddress, List<long> tagList, bool withTimeStamp)
        {
            // Works on a copy, so removing the finished batches never changes the caller's list.
            List<long> tempTagList = new List<long>(tagList);

            IParameterValueInfoCollection collection = new ParameterValueInfoCollection();
            // For example, 65 tags give Ceiling(65 / 30) = 3 batches, of 30, 30 and 5 tags.
            int howManyGroupOfTags = (int)Math.Ceiling(tempTagList.Count / (decimal)(MAX_NO_PARAMS_PER_REQUEST)); //get size based on max param bust.
            for(int i = 0; i < howManyGroupOfTags; i++)
            {
                // The result of a batch is null when the drive sent nothing; its tags then get the
                // invalid parameter, so the values stay in the order of the tags.
                List<long> batchOfTags = tempTagList.Take(MAX_NO_PARAMS_PER_REQUEST).ToList();
                IParameterValueInfoCollection batchOfValueInfos = GetBatchOfParameterValueInfos(ipaddress, batchOfTags, withTimeStamp);
                collection.AddParameters(batchOfValueInfos != null ? batchOfValueInfos.ParameterList : batchOfTags.ConvertAll(tag => (IParameterValueInfo)ParameterValueInfoCollection.GetInvalidParameter(tag)));

                // Drops the batch just sent. Once fewer than 30 tags remain, the last batch takes
                // all of them and the list is emptied.
                if(tempTagList.Count >= MAX_NO_PARAMS_PER_REQUEST)
                    tempTagList.RemoveRange(0, MAX_NO_PARAMS_PER_REQUEST);
                else
                    tempTagList.Clear();
            }

            return collection;
        }

        private IParameterValueInfoCollection GetBatchOfParameterValueInfos(IPAddress ipaddress, List<long> batchOfTags, bool withTimeStamp)
        {
            string tagString = string.Empty;
            int index = 0;
            foreach (var tag in batchOfTags)
            {
                // Builds "n0=a&n1=b&..." with indices that start at 0 in every batch. Values are
                // asked for with a 10000 offset on each tag, with or without the time stamp.
                if(withTimeStamp)
                    tagString = tagString + "n" + index.ToString() + "=" + (tag + 10000).ToString() + "&";
                else
                    tagString = tagString + "n" + index.ToString() + "=" + (tag + 10000).ToString() + "&";

                index++;
            }

            // The tag string keeps its trailing "&". No exception is caught in this method, so a
            // reply that fails to parse reaches the caller of GetParameterValueInfos.
            HttpWebRequest request = HttpFactory.CreateGet(new Uri(String.Format(GET_PARAMETERS_INFO_JSON, ipaddress.ToString(), tagString)));

            string response = GetResponse(request);

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var paramCol = serializer.Deserialize<ParameterValueInfoCollection>(response);

            return paramCol;
        }

        #endregion

        
        /// <summary>
        /// The response and its stream are always closed, through using, even when reading fails.
        /// </summary>
        private string GetResponse(HttpWebRequest request)
        {
            string response = string.Empty;
            try
            {
                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    Stream responseStream = webResponse.GetResponseStream();
                    StreamReader responseReader = new StreamReader(responseStream);
                    response = responseReader.ReadToEnd();
                    responseReader.Close();
                    responseStream.Close();
                }
            }
            catch { }
            // An empty string means the request or the read failed. Callers cannot tell this apart
            // from a drive that sent an empty body.
            return response;
        }
    }
}
