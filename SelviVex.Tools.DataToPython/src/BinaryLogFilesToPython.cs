/*
 * Converts binary log files into CSV text, one string per file. GetResults picks files from the -d
 * folder or the -f list and splits them into contiguous slices, one per processor. Each slice runs
 * on its own BackgroundWorker through ProcessFiles. Each file is unserialized and decoded by
 * version into a MyData of timestamped rows, column names and divisors; version 1 to 3 decoding
 * caches the parsed field definition per thread. The merged results are sorted by file name, and
 * DicToExcel writes each one, resolving mode-dependent divisors row by row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using Kernel.Message;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Collections;
namespace SelviVex.Tools.DataToPython
{
    /// <summary>
    /// Hundreds digit of a packed regulation mode, as ExtModeDivisor reads it with mode / 100; for
    /// example mode 201 gives 2, Voltage.
    /// </summary>
    public enum ExtLoopRegulationMode
    {
        None = 0,
        Current = 1,
        Voltage = 2,
        PF = 3,
        MW = 4,
        Rwi = 5
    }
    /// <summary>
    /// Remainder of a packed regulation mode modulo 100, as IntModeDivisor reads it; the implicit
    /// values are Impedance 0, Current 1 and Resistance 2.
    /// </summary>
    public enum IntLoopRegulationMode
    {
        Impedance,
        Current,
        Resistance
    }
    public class Bin2Table
    {
        /// <summary>
        /// Input paths set by GetResults before the workers start; each worker reads only its own
        /// index range of this array.
        /// </summary>
        private string[] files;
        /// <summary>
        /// Per-thread cache of the last definition text; the fields below hold what was parsed from
        /// it. Being thread-static, each worker thread keeps its own copy, so workers never share
        /// it, and a thread's first file always parses because its cache starts null.
        /// </summary>
        [ThreadStatic]
        private static string lastDefinition;
        [ThreadStatic]
        private static XPathNodeIterator lastFields;
        /// <summary>
        /// Column names, one per non-empty variable name, in definition order.
        /// </summary>
        [ThreadStatic]
        private static List<string> lastTrendsNames;
        /// <summary>
        /// One divisor per entry of lastTrendsNames; negative values are mode markers that
        /// DicToExcel resolves.
        /// </summary>
        [ThreadStatic]
        private static List<float> lastDivisors;
        /// <summary>
        /// One entry per selected field: true for a single 16-bit value, false for a bit set whose
        /// child elements each take one bit.
        /// </summary>
        [ThreadStatic]
        private static List<bool> lastFieldTypes;
        /// <summary>
        /// Every variable name in field order, empty ones included, so reading a record can skip
        /// empty names and still stay aligned with the fields.
        /// </summary>
        [ThreadStatic]
        private static List<string> lastVarNames;
        private const double SamplingFreqHz = 120d;
        /// <summary>
        /// Set by -xarc and passed to each file's decode as detectXarc.
        /// </summary>
        private bool findXarc = false;
        private List<string> tempFiles = new List<string>();

        /// <summary>
        /// Number of workers and of file slices; GetResults sets it to the processor count.
        /// </summary>
        private int cpuCount = 1;
        /// <summary>
        /// One list per completed worker, added under a lock by worker_RunWorkerCompleted;
        /// GetResults waits until it holds one entry per worker.
        /// </summary>
        private List<List<MyData>> resultsList = new List<List<MyData>>();

        private bool verbose = false;
        /// <summary>
        /// Returns one CSV text per decoded file, ordered by file name. -xarc sets findXarc and -v
        /// prints each file as it is processed. -d names the folder to search recursively for .bin
        /// files, and -f replaces that search with the paths that follow it.
        /// </summary>
        public List<string> GetResults(string[] args)
        {
            List<MyData> resultList = new List<MyData>();
            findXarc = Array.IndexOf<string>(args, "-xarc") >= 0;

            verbose = Array.IndexOf<string>(args, "-v") >= 0;

            // Get files list
            string currentPath = Directory.GetCurrentDirectory();
            var pathIndex = Array.IndexOf<string>(args, "-d");
            if (pathIndex >= 0)
            {
                pathIndex++;
                // An argument that is not an existing folder leaves the current directory in use.
                if (pathIndex < args.Length && Directory.Exists(args[pathIndex]))
                {
                    currentPath = args[pathIndex];
                }
            }

            // Searches every subfolder; this list is discarded when -f is present.
            files = Directory.GetFiles(currentPath, "*.bin", SearchOption.AllDirectories);

            var fileIndex = Array.IndexOf<string>(args, "-f");
            
            if (fileIndex >= 0)
            {
                // Takes consecutive existing paths after -f and stops at the first one that does
                // not exist; if none exist, the file list is empty and every worker gets an empty
                // range.
                while (++fileIndex < args.Length && File.Exists(args[fileIndex]))
                {
                    tempFiles.Add(args[fileIndex]);
                }
                files = tempFiles.ToArray();
            }

            // CPU count
            cpuCount = Environment.ProcessorCount;
            
            
            // create a list of background workers
            List<BackgroundWorker> bwList = new List<BackgroundWorker>();
            // Each worker gets its index as the argument, which TimeConsumingOperation turns into
            // its slice of files.
            for (int i = 0; i<cpuCount; i++)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                bwList.Add(worker);
                worker.RunWorkerAsync(i);
            }

            bool anyBusy;
            // Polls every millisecond until no worker reports busy and every completion handler,
            // which runs after IsBusy turns false, has added its results.
            do
            {
                anyBusy = false; // assume they are all done
                foreach (BackgroundWorker worker in bwList)
                {
                    // if any one is busy then we are not all done
                    anyBusy = anyBusy || worker.IsBusy;
                }
                // check if all done every 1 ms
                Thread.Sleep(1);
                // The count is read under the same lock worker_RunWorkerCompleted adds under.
                lock (resultsList)
                {
                    anyBusy = anyBusy || resultsList.Count < bwList.Count;
                }
            } while (anyBusy);

            // merge results
            foreach (List<MyData> myDataList in resultsList)
            {
                foreach (MyData myData in myDataList)
                    resultList.Add(myData);
            }

            // Sorting uses MyData.CompareTo, so output follows file names, not the order in which
            // workers finished.
            resultList.Sort();

            // to python memory
            List<string> csvResults = new List<string>();
            foreach (MyData result in resultList)
            {
                StringBuilder memory = new StringBuilder();
                StringWriter writer = new StringWriter(memory);

                // false selects comma separators; each result gets its own writer, so each
                // returned string holds one file.
                DicToExcel(result,false,writer);
                writer.Close();
                csvResults.Add(memory.ToString());
            }
            return csvResults;
        }


        /// <summary>
        /// Writes a header of Timestamp and the column names, then one line per row: the timestamp
        /// in invariant format, then each value divided by its divisor. outFileXlsType picks tab
        /// instead of comma. Any exception is printed and ends the output, leaving what was already
        /// written in the writer.
        /// </summary>
        public void DicToExcel(MyData dict, bool outFileXlsType, StringWriter writer)
        {
            string strSepChar = (outFileXlsType) ? "\t" : ",";

            try
            {

                // Headers
                StringBuilder strLine = new StringBuilder();
                strLine.Append("Timestamp" + strSepChar);
                List<float> divisors=dict.MainDivisors;
                foreach (string col in dict.MainTrendsNames)
                {
                    strLine.Append(col + strSepChar);
                }

                // Drops the trailing separator; with no columns the header is just Timestamp.
                writer.WriteLine(strLine.ToString(0, strLine.Length - 1));

                IEnumerator<KeyValuePair<DateTime, float[]>> it = dict.Data.GetEnumerator();
                // Data
                for (int i = 0; i < dict.Data.Count; i++)
                {
                    strLine = new StringBuilder();
                    if (!it.MoveNext())
                        break;
                    DateTime t = it.Current.Key;
                    strLine.Append(t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + strSepChar);
                    float[] row = it.Current.Value;
                    // Looked up on every row; without this column the index is -1 and the mode
                    // stays -1.
                    int regulationModeIndex = dict.MainTrendsNames.IndexOf("RegStatus.RegulationMode");
                    int regulationMode = -1;
                    if (regulationModeIndex >= 0)
                    {
                        // The mode comes from the raw stored value before any division, so a
                        // packed mode such as 201 is used as stored.
                        regulationMode = (int)row[regulationModeIndex];
                    }
                    for (int j= 0; j < row.Length; j++)
                    {
                        // Divisors line up with row positions; a row longer than the divisor list
                        // throws and is caught below.
                        float divisor = divisors[j];
                        if (divisor < 0)
                        { 
                            // Markers are resolved only when the mode column is present;
                            // otherwise the value is divided by the negative marker itself.
                            if (regulationModeIndex >= 0)
                            {
                                // Example with mode 201: marker -1 uses 201 % 100 = 1, Current,
                                // giving 100. Marker -2 uses 201 / 100 = 2, Voltage, giving 10.
                                // Marker -3 takes that 10 because it is not 1. With mode 1 the
                                // external part is 0, so -3 falls back to the internal divisor
                                // 100.
                                if (divisor == -1)
                                    divisor = this.IntModeDivisor(regulationMode);
                                else if (divisor == -2)
                                    divisor = this.ExtModeDivisor(regulationMode);
                                else if (divisor == -3)
                                {
                                    var extmode = this.ExtModeDivisor(regulationMode);
                                    if (extmode == 1)
                                        divisor = this.IntModeDivisor(regulationMode);
                                    else
                                        divisor = extmode;
                                }
                            }
                        }
                        // Invariant formatting keeps the decimal point from clashing with the
                        // comma column separator.
                        strLine.Append((row[j]/divisor).ToString(CultureInfo.InvariantCulture) + strSepChar);
                    }

                    writer.WriteLine(strLine.ToString(0, strLine.Length - 1));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while writing CSV");
                Console.Write(e.ToString());
                return;
            }
            finally { }
        }
        /// <summary>
        /// Runs on a pool thread; the integer argument selects the slice, and the returned list
        /// becomes the result that worker_RunWorkerCompleted collects.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Get the BackgroundWorker that raised this event.
            BackgroundWorker worker = sender as BackgroundWorker;

            // Assign the result of the computation
            // to the Result property of the DoWorkEventArgs
            // object. This is will be available to the 
            // RunWorkerCompleted eventhandler.
            int i = (int)e.Argument;
            e.Result = TimeConsumingOperation(worker, i);

            // Checks whether the Cancellation Pending is true. If it is true, the
            // e.Cancel flag is set to True.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Adds the worker's list; GetResults ends its wait once every worker has added one.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (resultsList)
            {
                resultsList.Add(e.Result as List<MyData>);
            }
        }

        /// <summary>
        /// Example with 10 files and 4 workers: bounds are i*10/4, giving ranges 0-2, 2-5, 5-7 and
        /// 7-10, so the slices are contiguous and cover every file once; Math.Min keeps the last
        /// end inside the array.
        /// </summary>
        private List<MyData> TimeConsumingOperation(
                                BackgroundWorker bw,
                                int i)
        {
            return ProcessFiles(bw, files, i * files.Length / cpuCount, Math.Min(files.Length,(i+1) * files.Length / cpuCount) , findXarc);
        }

        /// <summary>
        /// Returns one MyData per version 0 to 3 file; files that cannot be read or decoded are
        /// reported and skipped.
        /// </summary>
        private List<MyData> ProcessFiles(BackgroundWorker bw, string[] files, int startIndex, int endIndex, bool detectXarc)
        {
            List<MyData> myDataList = new List<MyData>();
            MyData myData = new MyData();
            // The end index is exclusive.
            for(int i = startIndex; i < endIndex; i++) {
                // Cancellation stops before the next file; results gathered so far are still
                // returned.
                if (bw.CancellationPending)
                {
                    break;
                }
                string file = files[i];
                Composite pack = null;
                // Paths that no longer exist are skipped without a message.
                if(File.Exists(file)) {
                 try
                 {
                     // Reads the whole file into memory; a failure here is printed and the file
                     // skipped.
                     pack=MessageHandler.Unserialize(File.ReadAllBytes(file));
                 } catch (Exception ex) {
                     Console.WriteLine("Error while unserializing file: "+file);
                     Console.WriteLine(ex.Message);
                     continue;
                 }
			    try
				 {
					#region V0 Files
					// Files without a Version property take the version 0 path.
					if (!pack.Properties.ContainsKey("Version")) 
                     {
					     myData = ProcessVersion0(file, pack);
					     myDataList.Add(myData);
				     }
					#endregion
					#region V1 Files
				    else if ((int)pack.Properties["Version"] == 1)
				    {
                        myData = ProcessVersion1(file, pack, detectXarc);
                        myDataList.Add(myData);
				    }
					#endregion
					#region V2 Files
                    else if ((int)pack.Properties["Version"] == 2)
                    {
                        myData = ProcessVersion2(file, pack, detectXarc);
                        myDataList.Add(myData);
                    }
					#endregion
					#region V3 Files
                    else if ((int)pack.Properties["Version"] == 3)
                    {
                        myData = ProcessVersion3(file, pack, detectXarc);
                        myDataList.Add(myData);
                    }
					#endregion
					#region Unexpected Version
					else throw new InvalidDataException();
					#endregion
				 }
				 catch (Exception excp) { Console.WriteLine(file + " " + excp.Message + " " + excp.StackTrace); }
                }
            }
            return myDataList;
        }

        /// <summary>
        /// Version 0 rows follow the Log table column order; each value is read by its declared
        /// type and scaled by column name. RegulationMode must precede External and Internal
        /// columns in a row for their divisors to use the current mode. The values are scaled
        /// here, so every divisor of the result is 1.
        /// </summary>
        private MyData ProcessVersion0(string file, Composite pack)
        {
            // RawPacket holds the records; Log only supplies the column names, types and order.
            Binary raw = (pack["RawPacket"] as Binary);
            Table log = (pack["Log"] as Table);
            List<string> headers = new List<string>();

            // Headers leave out TimeStamp, keeping them aligned with the values added to each row.
            foreach (Column column in log.Columns) if (column.Name != "TimeStamp") headers.Add(column.Name);
            MemoryStream memStream = new MemoryStream(raw.Memory);
            BinaryReader reader = new BinaryReader(memStream);
            int regulationMode = 0;
            Dictionary<DateTime, float[]> dic = new Dictionary<DateTime, float[]>();
            // Each pass reads one record: every column in order, sized by type, with 8 bytes for
            // double, 2 for 16-bit, 1 for bool and 4 for int and float. A record cut short by the
            // end of the data throws, and the file is skipped.
            while (memStream.Position < memStream.Length)
            {
                double timestamp = 0;
                List<float> dataLine = new List<float>();
                foreach (Column column in log.Columns)
                {
                    double data = 0;
                    if (column.Type == typeof(double) && column.Name == "TimeStamp") timestamp = reader.ReadDouble();
                    else
                    {
                        if (column.Type == typeof(double)) data = reader.ReadDouble();
                        else if (column.Type == typeof(UInt16) || column.Type == typeof(Int16)) data = Convert.ToDouble(reader.ReadInt16());
                        else if (column.Type == typeof(bool)) data = reader.ReadBoolean() ? 1 : 0;
                        else if (column.Type == typeof(int) || column.Type == typeof(uint)) data = reader.ReadInt32();
                        else if (column.Type == typeof(float)) data = reader.ReadSingle();
                        else throw new InvalidDataException("Unexpected data type");
                        switch(column.Name)
                        {
                            // The mode is kept for External and Internal columns of this and
                            // following records until it changes; its own value stays unscaled.
                            case "RegulationMode": regulationMode = (int)data; break;
                            case "I1": case "I2": case "I3":
                            case "Z1": case "Z2": case "Z3":
                            case "R1": case "R2": case "R3":
                                // For example a stored I1 of 1234 becomes 12.34; V columns use 10,
                                // so 2305 becomes 230.5.
                                data /= 100; break;
                            case "V1": case "V2": case "V3":
                                data /= 10; break;
                            default:
                                // Name checks run in order, so a name containing both Pressures
                                // and External is divided by 10 only.
                                if(column.Name.Contains("Pressures")) data/=10;
                                else if(column.Name.Contains("External")) data/=ExtModeDivisor(regulationMode);
                                else if(column.Name.Contains("Internal"))data/=IntModeDivisor(regulationMode);
                                else if(column.Name.Contains("FilteredOutputs")||column.Name.Contains("RawOutputs"))data/=3.2767;
                                break;
                        }
                        dataLine.Add((float)data);
                    }
                }
                // A repeated timestamp makes Add throw, and the whole file is skipped.
                dic.Add(JulianDayToDateTime(timestamp), dataLine.ToArray());
            }
            MyData myData = new MyData();
            myData.FileName = file;
            myData.Data = dic;
            myData.MainTrendsNames = headers;
            foreach (string header in headers) myData.MainDivisors.Add(1);
            return myData;
        }
        private MyData ProcessVersion1(string file, Composite pack, bool detectXarc)
        {
            return ProcessVersionN(1, file, pack, detectXarc);
        }
        private MyData ProcessVersion2(string file, Composite pack, bool detectXarc)
        {
            return ProcessVersionN(2, file, pack, detectXarc);
        }
        private MyData ProcessVersion3(string file, Composite pack, bool detectXarc)
        {
            return ProcessVersionN(3, file, pack, detectXarc);
        }
        /// <summary>
        /// Decodes a version 1 to 3 file whose RawData holds fixed-size records of one signed
        /// 16-bit word per selected field. Timestamps are not stored: each record's time is
        /// StartTime plus its index times Increment. Values are kept raw, and their divisors are
        /// returned for DicToExcel to apply.
        /// </summary>
        private MyData ProcessVersionN(int packetVersion, string file, Composite pack, bool detectXarc)
        {
            MyData myData = new MyData();
            DateTime start = (DateTime)pack.Properties["StartTime"];
            double timeInterval = (double)pack.Properties["Increment"];
            // TimeSpan has 10,000 ticks per millisecond, so Increment is read as milliseconds; 8.5
            // gives 85,000 ticks, and fractions below one tick are truncated.
            long ticksInterval = (long)(timeInterval * 10000);

            string definition = (string)pack.Properties["Definition"];

            if (verbose)
            {
                Console.WriteLine("Processing file " + file);
            }

            // Parses again only when the text differs from this thread's last definition; files
            // that share a definition reuse the cached lists.
            if (definition != lastDefinition)
            {
                StringReader definitionReader = new StringReader(definition);
                XmlReaderSettings definitionSettings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so parsing neither
                // processes a DTD nor resolves external references.
                definitionSettings.DtdProcessing = DtdProcessing.Prohibit;
                definitionSettings.XmlResolver = null;
                XPathDocument doc = new XPathDocument(XmlReader.Create(definitionReader, definitionSettings));
                var definitionNavigator = doc.CreateNavigator();
                XPathNodeIterator it;
                // Versions 2 and 3 keep only fields of objects marked logged='y'; version 1 takes
                // the fields of every object.
                if (packetVersion == 3)
                    it = definitionNavigator.Select("//object[@logged='y']/field");
                else if (packetVersion == 2)
                    it = definitionNavigator.Select("//object[@logged='y']/field");
                else if (packetVersion == 1)
                    it = definitionNavigator.Select("//object/field");
                else
                {
                    throw new NotImplementedException("Unknown packet version: " + packetVersion);
                }
                // The clone is saved before the loop below advances the iterator, so each record
                // can replay the fields from the start.
                lastFields = it.Clone();
                List<string> mainTrendsNames = new List<string>();
                List<float> mainDivisors = new List<float>();
                List<bool> fieldTypes = new List<bool>();
                List<string> varNames = new List<string>();
                

                while (it.MoveNext())
                {
                    // A field with type s is a single value; any other field is a bit set whose
                    // child elements name its bits.
                    bool single = it.Current.GetAttribute("type", String.Empty) == "s";
                    fieldTypes.Add(single);
                    if (single)
                    {
                        string varName = it.Current.Value.Trim();
                        varNames.Add(varName);
                        // An empty name still uses its slot in the record but adds no column.
                        if (varName.Length>0)
                        {
                            mainTrendsNames.Add(varName);

                            float divisorValue = 0;
                            string divValue = it.Current.GetAttribute("div", String.Empty);
                            // Only plain decimal digits and a point parse, so a leading sign
                            // fails; 0 becomes 1 to avoid division by zero. A missing div, or
                            // unparsed text other than I, E or I|E, gives 1.
                            if (float.TryParse(divValue, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out divisorValue))
                            {
                                // Examples: div "100" gives 100, "2.5" gives 2.5, "0" gives 1 and
                                // "E" gives marker -2.
                                if (divisorValue == 0) divisorValue = 1;
                            }
                            else {
                                // handle special cases for dividing by respective mode
                                if (string.Equals(divValue,"I"))
                                    divisorValue=-1;
                                else if (string.Equals(divValue,"E"))
                                    divisorValue=-2;
                                else if (string.Equals(divValue,"I|E"))
                                    divisorValue=-3;
                                else
                                    divisorValue=1;
                            }
                        
                            mainDivisors.Add(divisorValue);
                        }
                    }
                    else
                    {
                        XPathNodeIterator child = it.Current.SelectChildren(XPathNodeType.Element);
                        while (child.MoveNext())
                        {
                            string varName = child.Current.Value.Trim();
                            varNames.Add(varName);
                            if (varName.Length>0)
                            {
                                mainTrendsNames.Add(varName);
                                // Bit columns always get divisor 1, so they print as 0 or 1.
                                mainDivisors.Add(1);
                            }
                        }
                    }
                }
                // An XML error in the definition throws while the document is built, before any
                // cache field changes; these lines replace the rest of the cache together with
                // lastDefinition.
                lastTrendsNames=mainTrendsNames;
                lastDivisors=mainDivisors;
                lastDefinition=definition;
                lastFieldTypes = fieldTypes;
                lastVarNames = varNames;
                definitionReader.Close();                
            }
            

            Binary raw = (pack["RawData"] as Binary);
            MemoryStream rawDataStream = new MemoryStream(raw.Memory);
            BinaryReader reader = new BinaryReader(rawDataStream);
            Dictionary<DateTime, float[]> dic = new Dictionary<DateTime, float[]>();

            DateTime currentTimestamp=start;
            while (rawDataStream.Position < rawDataStream.Length)
            {
                List<float> dataLine = new List<float>();
                // Each record restarts the field iterator and both enumerators from the cache, so
                // a record reads exactly one 16-bit word per field: 3 fields take 6 bytes, and 60
                // bytes of RawData give 10 records.
                XPathNodeIterator it = lastFields.Clone();
                IEnumerator<bool> fieldTypes = lastFieldTypes.GetEnumerator();
                IEnumerator<string> varNames = lastVarNames.GetEnumerator();
                while (it.MoveNext())
                {
                    // The word is read even for fields with empty names, which keeps later fields
                    // at the right offset.
                    short rawValue = reader.ReadInt16();
                    fieldTypes.MoveNext();
                    bool single = fieldTypes.Current;
                    if (single)
                    {
                        varNames.MoveNext();
                        string varName = varNames.Current;
                        if (varName.Length>0)
                        {
                            dataLine.Add(rawValue);
                        }
                    }
                    else
                    {
                        XPathNodeIterator child = it.Current.SelectChildren(XPathNodeType.Element);
                        int j = 0;
                        while (child.MoveNext())
                        {
                            varNames.MoveNext();
                            string varName = varNames.Current;
                            if (varName.Length>0)
                            {
                                // Bit j of the word belongs to the j-th child, bit 0 first: a word
                                // of 5 with children A, B and C gives A=1, B=0 and C=1.
                                float data = (((rawValue >> j) & 0x01) == 0x01) ? 1 : 0;
                                dataLine.Add(data);
                            }
                            j++;
                        }
                    }
                }
                dic.Add(currentTimestamp, dataLine.ToArray());
                // With a zero step, the second record repeats the key and Add throws; an odd byte
                // left at the end makes ReadInt16 throw. Either way the file is skipped.
                currentTimestamp = currentTimestamp.AddTicks(ticksInterval);
            }
            myData.FileName=file;
            myData.Data=dic;
            // These are the cached list objects themselves, shared by every result this thread
            // builds from the same definition, so changing one result's lists changes the others.
            myData.MainTrendsNames=lastTrendsNames;
            myData.MainDivisors=lastDivisors;
            return myData;
        }

        /// <summary>
        /// Converts a Julian day number, counted from noon, to a calendar date and time; for
        /// example 2451545.0 gives 2000-01-01 12:00:00.000.
        /// </summary>
        public DateTime JulianDayToDateTime(double jDay)
        {
            double Hour = 24;
            double min = 60;
            double sec = 60;
            double secondsPerDay = 86400;
            double milliSec = 1000;


            // Adds half a millisecond so the truncations below round to the nearest millisecond.
            jDay += 0.0005 / secondsPerDay;
            double I = Math.Floor(jDay + 0.5);
            double F = jDay + 0.5 - I;
            // A and B apply the Gregorian correction to the day count; C through G then split it
            // into year, month and day.
            double A = Math.Floor((I - 1867216.25) / 36524.25);
            double B = I + 1 + A - Math.Floor(A / 4);
            double C = B + 1524;
            double D = Math.Floor((C - 122.1) / 365.25);
            double E = Math.Floor(365.25 * D);
            double G = Math.Floor((C - E) / 30.6001);

            int day = (int)Math.Floor(C - E - Math.Floor(30.6001 * G) + F);
            int month = (int)((G < 14) ? G - 1 : G - 13);
            int year = (int)((month > 2) ? D - 4716 : D - 4715);

            // hours, mins, secs
            double temp = ((jDay - 0.5) - Math.Floor(jDay - 0.5)) * Hour;
            int hr = (int)temp;
            temp = (temp - (long)temp) * min;
            int mins = (int)temp;
            temp = (temp - (long)temp) * sec;
            int second = (int)temp;
            temp = (temp - (long)temp) * milliSec;

            return new DateTime(year, month, day, hr, mins, second, (int)temp);
        }


        /// <summary>
        /// Moves filteredValue toward newValue by the fraction alpha, then stores and returns it:
        /// with 10, 20 and 0.1, both the result and the stored value become 11.
        /// </summary>
        private double Filter(ref double filteredValue, double newValue, double alpha)
        {
            return (filteredValue += ((newValue - filteredValue) * alpha));
        }

        /// <summary>
        /// Same rule as marker -3 in DicToExcel: the external divisor, or the internal one when the
        /// external divisor is 1.
        /// </summary>
        public int RegModeDivisor(int mode)
        {
            var divResult = this.ExtModeDivisor(mode);
            return (divResult == 1) ? IntModeDivisor(mode) : divResult;
        }
        
        /// <summary>
        /// Integer division takes the hundreds: 301 gives 3, PF, so 10000. A hundreds value of 0 or
        /// outside 1 to 5 gives 1.
        /// </summary>
        public int ExtModeDivisor(int mode)
        {
            int extMode=mode/100;
            switch((ExtLoopRegulationMode)extMode)
            {
                case ExtLoopRegulationMode.Current:
                    return 100;
                case ExtLoopRegulationMode.Voltage:
                    return 10;
                case ExtLoopRegulationMode.PF:
                    return 10000;
                case ExtLoopRegulationMode.MW:
                    return 100;
                case ExtLoopRegulationMode.Rwi:
                    return 10;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Uses mode % 100: remainders 0, 1 and 2 give 100 and any other gives 1, so 305 gives 1.
        /// </summary>
        public int IntModeDivisor(int mode)
        {
            int intMode=mode%100;
            switch((IntLoopRegulationMode)intMode)
            {
                case IntLoopRegulationMode.Impedance:
                    return 100;
                case IntLoopRegulationMode.Current:
                    return 100;
                case IntLoopRegulationMode.Resistance:
                    return 100;
                default:
                    return 1;
            }
        }
        Stack<double[]> Xstack = new Stack<double[]>();
    }
}
