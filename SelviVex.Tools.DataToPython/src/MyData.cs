/*
 * Holds one decoded log file: its rows keyed by timestamp, the column names, one divisor per
 * column and the source path. Each row array follows MainTrendsNames, and MainDivisors uses the
 * same positions, as DicToExcel expects. Instances sort by file name, so merged results come out
 * in path order.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Kernel.Message;

namespace SelviVex.Tools.DataToPython
{
    [Serializable]
    public class MyData : IComparable<MyData>
    {
        private Dictionary<DateTime, float[]> data = new Dictionary<DateTime, float[]>();
        private List<string> mainTrendsNames = new List<string>();
        private List<float> mainDivisors = new List<float>();
        private string fileName;
        public Dictionary<DateTime, float[]> Data
        {
            get { return data; }
            set { data = value; }
        }
        public List<string> MainTrendsNames
        {
            get { return mainTrendsNames; }
            set { mainTrendsNames = value; }
        }
        public List<float> MainDivisors
        {
            get { return mainDivisors; }
            set { mainDivisors = value; }
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
		
		/// <summary>
		/// A null argument sorts before this instance.
		/// </summary>
		public int CompareTo(MyData comparePart)
      {
          if (comparePart == null)
              return 1;
          else
              return this.FileName.CompareTo(comparePart.FileName);
      }
    }
}
