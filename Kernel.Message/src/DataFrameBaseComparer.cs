/*
 * Compares frame trees by flattening each one into dotted paths with string values, then reports
 * the paths whose values differ between the frames. Compare builds a Table with a Path column and
 * one column per frame, named by the frame's index. ExtractVariables walks each frame recursively,
 * finding or adding the row for every path and filling that frame's column. A row counts as
 * changed when any two neighbouring frames disagree.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Kernel.Message
{
	public class DataFrameBaseComparer : IFrameBaseComparer
	{

		/// <summary>
		/// Checked against bare property keys, not full paths, and only for Properties entries.
		/// </summary>
		ArrayList _excludePaths = new ArrayList();

		public static DataFrameBaseComparer Default
		{
			// Each access returns a fresh comparer with no exclusions.
			get { return new DataFrameBaseComparer(null); }
		}

		public DataFrameBaseComparer(IEnumerable excludePaths)
		{
			if(excludePaths != null)
			{
				foreach(object path in excludePaths)
				{
					_excludePaths.Add(path);
				}
			}
		}

		public string[] Compare(FrameBase left, FrameBase right)
		{
			return Compare(new FrameBase[] { left, right });
		}

		public string[] Compare(FrameBase[] frames)
		{
			Table modifications = new Table("Modifications");
			ColumnSet cs = new ColumnSet();
			cs.Add("Path", typeof(string));
			// Frame columns are named 0, 1, 2 and so on, so input index i maps to column i.
			string[] frameNumbers = new string[frames.Length];
			for(int i=0; i<frames.Length; i++)
			{
				frameNumbers[i] = i.ToString();
				cs.Add(frameNumbers[i], typeof(string));
			}
			modifications.Columns = cs;
			for(int i=0; i<frames.Length; i++)
			{
				ExtractVariables(frames[i], string.Empty, frameNumbers[i], modifications);
			}
			List<string> changedPaths = new List<string>();
			foreach(DataLine modification in modifications)
			{
				string previousVersion = null;
				bool modificationFound = false;
				foreach(string target in frameNumbers)
				{
					// Each column is compared with the one before it; for values a, a, b the check
					// between columns 1 and 2 fails and the row is reported.
					if(previousVersion != null && !modification[previousVersion].Equals(modification[target]))
					{
						modificationFound = true;
						break;
					}
					previousVersion = target;
				}
				if(modificationFound)
				{
					// Output has the form Path$value0$value1. A frame lacking the path shows an
					// empty value, so a path present in only some frames is reported.
					System.Text.StringBuilder builder = new System.Text.StringBuilder((string)modification["Path"]);
					foreach(string target in frameNumbers)
					{
						builder.Append("$" + modification[target]);
					}
					changedPaths.Add(builder.ToString());
				}
			}
			return changedPaths.ToArray();
		}

		private void ExtractVariables(FrameBase structure, string path, string targetVersion, Table modifications)
		{
			// Each level appends a dot and its Name, leaving a leading dot that Remove(0, 1)
			// strips later. Example: a root named A with a child named B gives .A.B, and property
			// x becomes A.B.x.
			path = path + "." + (string)structure.Properties["Name"];
			foreach(string key in structure.Properties.Keys)
			{
				if(key != "Name" && !_excludePaths.Contains(key))
				{
					string currentPath = path.Remove(0, 1) + "." + key;
					// Rows are keyed by the adjusted path so values from every frame land in the
					// same row.
					DataLine modification = FindRowByPath(adjustPath(currentPath), modifications);
					if(modification == null)
					{
						modification = modifications.NewDataLine();
						// Every column starts empty, so a frame lacking this path compares as an
						// empty string rather than null.
						foreach(Column column in modification.Columns)
						{
							modification[column.Name] = string.Empty;
						}
						modification["Path"] = adjustPath(currentPath);
						modifications.Add(modification);
					}
					if(structure.Properties[key] is DateTime)
					{
						// DateTime values become a fixed [Timestamp] format rather than going
						// through ToString.
						modification[targetVersion] = string.Format("[Timestamp]{0:yyyyMMddTHHmmssZ}", structure.Properties[key]);
					}
					else
					{
						modification[targetVersion] = structure.Properties[key].ToString();
					}
				}
			}
			// A Composite's children recurse with this level's path. Collection, Table and Binary
			// frames are leaves whose entries are flattened here.
			if(structure is Composite)
			{
				Composite composite = (Composite)structure;
				foreach(FrameBase frame in composite)
				{
					ExtractVariables(frame, path, targetVersion, modifications);
				}
			}
			else if(structure is Collection)
			{
				Collection collection = (Collection)structure;
				foreach(string key in collection.Keys)
				{
					string currentPath = path.Remove(0, 1) + "." + key;
					DataLine modification = FindRowByPath(adjustPath(currentPath), modifications);
					if(modification == null)
					{
						modification = modifications.NewDataLine();
						foreach(Column column in modification.Columns)
						{
							modification[column.Name] = string.Empty;
						}
						modification["Path"] = adjustPath(currentPath);
						modifications.Add(modification);
					}
					modification[targetVersion] = Convert.ToString(collection[key]);
				}
			}
			else if(structure is Table)
			{
				Table table = (Table)structure;
				foreach(DataLine dataLine in table)
				{
					foreach(Column column in table.Columns)
					{
						// Number and Name only identify rows, so they are not compared themselves.
						if(column.Name != "Number" && column.Name != "Name")
						{
							string currentPath = path.Remove(0, 1) + ".";
							// A row is identified by its Number column, else Name, else its first
							// value. Example: row Number 3 with column Price under A gives
							// A.[3].Price.
							if(table.Columns.Contains("Number"))
								currentPath = currentPath + "[" + dataLine["Number"] + "].";
							else if(table.Columns.Contains("Name"))
								currentPath = currentPath + "[" + dataLine["Name"] + "].";
							else
								currentPath = currentPath + "[" + dataLine[0] + "].";
							string newPath = currentPath + column.Name;
							DataLine modification = FindRowByPath(adjustPath(newPath), modifications);
							if(modification == null)
							{
								modification = modifications.NewDataLine();
								foreach(Column col in modification.Columns)
								{
									modification[col.Name] = string.Empty;
								}
								modification["Path"] = adjustPath(newPath);
								modifications.Add(modification);
							}
							modification[targetVersion] = Convert.ToString(dataLine[column.Name]);
						}
					}
				}
			}
			else if(structure is Binary)
			{
				Binary binary = (Binary)structure;
				byte[] data = binary.Memory;
				string currentPath = path.Remove(0, 1) + ".Memory";
				DataLine modification = FindRowByPath(adjustPath(currentPath), modifications);
				if(modification == null)
				{
					modification = modifications.NewDataLine();
					foreach(Column column in modification.Columns)
					{
						modification[column.Name] = string.Empty;
					}
					modification["Path"] = adjustPath(currentPath);
					modifications.Add(modification);
				}
				// Memory bytes are decoded as UTF-16 little-endian text, so the comparison shows
				// them as a string.
				System.Text.Decoder decoder = System.Text.Encoding.Unicode.GetDecoder();
				int charCount = decoder.GetCharCount(data, 0, data.Length);
				char[] toChar = new char[charCount];

				decoder.GetChars(data, 0, data.Length, toChar, 0);
				modification[targetVersion] = new string(toChar);
			}
		}

		private string adjustPath(string path)
		{
			// Paths starting with Profile lose their first segment, so ProfileA.B.x becomes B.x. A
			// path with no dot comes back whole, since IndexOf gives -1 and Substring(0) returns
			// everything.
			if(path.StartsWith("Profile"))
			{
				return path.Substring(path.IndexOf('.') + 1);
			}
			return path;
		}

		private DataLine FindRowByPath(string path, Table modifications)
		{
			// A linear scan over the rows built so far; null means no row exists yet for the path.
			foreach(DataLine line in modifications)
			{
				if((string)line["Path"] == path)
					return line;
			}
			return null;
		}
	}
}
