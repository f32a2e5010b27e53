/*
 * Resolves and updates values inside a message tree of Composite, Collection, Table and DataLine
 * nodes using dot-separated paths, and adds type-compatibility and type-name helpers. GetValue
 * splits the path on '.' and passes each segment, with the node reached so far, to the throwing
 * ParsePartialPath overload. PathExist walks the path the same way with the bool overload, which
 * returns false instead of throwing, and the defaulting GetValue calls PathExist before GetValue.
 * SetValue resolves the parent of the last segment through GetValue and then writes into that
 * parent according to its type. Segments may be a "[n]" index, a "[col=val]" or "[a=x&b=y]" row
 * query with "{dot}" standing for '.', "@Count", or a name holding '!', which yields the negated
 * boolean.
 */
using System;
using System.Globalization;

namespace Kernel.Message
{
	/// <summary>
	/// Static methods to ease the use of kernelmessage object
	/// </summary>
	public sealed class KernelMessageUtils
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, so every member is
		/// reached statically.
		/// </summary>
		private KernelMessageUtils(){}

		/// <summary>
		/// Return an object under the specified path of the message. The object   
		/// will be a basic type if the path specified corresponds to a field, 
		/// or a kernelmessage object if the path specified corresponds to an 
		/// FrameBase (FrameBase, Collection, Table, DataLine).
		/// </summary>
		/// <param name="model">The message</param>
		/// <param name="path">The path</param>
		/// <returns>The object under the specified path</returns>
		public static object GetValue(FrameBase model, string path)
		{
			
			//obtain the node name
			string nodeName = string.Empty;

			// The node's "Name" property lets a caller address the root by its own name as well as
			// by ".".
			if(model.Properties != null)
			{
				if(model.Properties.ContainsKey("Name"))
				{
					nodeName = model.Properties["Name"].ToString();
				}
				
			}

			//check to see if the path to address this method is to this object itself
			if(path == "." || path == nodeName)
			{
				// The name counts only when it is the whole path; "Root.X" on a node named "Root"
				// still looks up a segment "Root" on that node.
				return model;
			}
						
			// Each segment is resolved against the result of the previous one, so "A.B" returns B
			// read from A. A segment that cannot be resolved throws PathNotFoundException or
			// InvalidPathException.
			string[] partialPaths = path.Split(new char[]{'.'});
			object retValue = model;
			for(int i = 0; i < partialPaths.Length; i++)
			{
			
				retValue = ParsePartialPath(partialPaths[i], retValue);
			}
			
			return retValue;
		}
		
		/// <summary>
		/// Returns the specified parameter value or default value if it does not exist in
		/// the model path given.
		/// </summary>
		/// <param name="model">The message</param>
		/// <param name="path">The path</param>
		/// <param name="defaultValue">The value returned when the path does not exist</param>
		/// <returns>The value under the path or the default value</returns>
		public static object GetValue(FrameBase model, string path, object defaultValue)
		{
			// The path is walked twice, once to test it and once to read it. PathExist also
			// reports false when the final value is null, so a stored null comes back as
			// defaultValue.
			if(PathExist(model, path))
			{
				return GetValue(model, path);
			}
			else
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Obtains the value of a node inside an FrameBase given a path
		/// </summary>
		/// <param name="partialPath">The path</param>
		/// <param name="model">The kernelmessage model</param>
		/// <returns>The value of the node in the path</returns>
		private static object ParsePartialPath(string partialPath, object model)
		{
			//obtain type of the receiving object
			System.Type objectType = model.GetType();

			//Decides next action depending on the type
			if(objectType == typeof(Composite))
			{
				// Type matching above uses exact equality, so a subclass of these four types falls
				// to the final else and throws.
				Composite composite = model as Composite;

				// A direct child key is tried before any modifier, so a child whose key holds '[',
				// '@' or '!' is returned as is.
				if(composite.ContainsKey(partialPath))
				{
					return composite[partialPath];
				}
				else if(partialPath.Contains("["))
				{
					//array query
					string index = partialPath.Replace("[", "").Replace("]", "");
				
					// Every bracket in the segment is removed, not just the outer pair. "[2]"
					// becomes 2, while "a[2]" becomes "a2", which does not parse and so throws.
					int intIndex = 0;
					if(int.TryParse(index, out intIndex))
					{
						// An index that parses but is not below Count skips this return and throws
						// PathNotFoundException below.
						if(intIndex < composite.Count)
						{	
							return composite[intIndex];
						}
					}
					throw new PathNotFoundException(partialPath);
				}
				else if(partialPath.Contains("@"))
				{
					// Every '@' is stripped, and only "Count" is accepted as a command. "@Count"
					// returns the number of children, not the number of properties.
					string command = partialPath.Replace("@", "");
					if(command == "Count")
					{
						return composite.Count;
					}
					else
					{
						throw new InvalidPathException("Unknown Command: " + partialPath);
					}
				}
                else if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    // The negation modifier reads only Properties and never children. The value is
                    // cast to bool, so a property that is not boolean throws InvalidCastException
                    // rather than a path exception.
                    if(composite.Properties.ContainsKey(propertyName))
                    {
                        bool negation = (bool)composite.Properties[propertyName];
                        return !negation;
                    }
                    else
                    {
                        throw new PathNotFoundException(partialPath + " -> " + propertyName);
                    }
                }
                else
                {
                    // A plain segment that is neither a child key nor a property ends the walk
                    // with PathNotFoundException.
                    if(composite.Properties.ContainsKey(partialPath))
					{
						return composite.Properties[partialPath];
					}
                    else
                    {
                        throw new PathNotFoundException(partialPath);
                    }
				}
				
			
			}
			else if(objectType == typeof(Collection))
			{
				Collection collection = model as Collection;

                // A Collection has no index or "@" commands here. Its own entries are searched
                // before its Properties, both for negation and for plain lookup.
                if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    if(collection.ContainsKey(propertyName))
                    {
                        bool negation = (bool)collection[propertyName];
                        return !negation;
                    }
                    else if(collection.Properties.ContainsKey(propertyName))
                    {
                        bool negation = (bool)collection.Properties[propertyName];
                        return !negation;
                    }
                    else
                    {
                        throw new PathNotFoundException(partialPath + " -> " + propertyName);
                    }
                }
                else
                {
                    if(collection.ContainsKey(partialPath))
                    {
                        return collection[partialPath];
                    }
                    else if(collection.Properties.ContainsKey(partialPath))
                    {
                        return collection.Properties[partialPath];
                    }
                    else
                    {
                        throw new PathNotFoundException(partialPath);
                    }
                }
                
			}
			else if(objectType == typeof(Table))
			{
				Table table = (Table)model;
			
				// Table properties are checked before any modifier, so a property whose name holds
				// '!', '[' or '@' is still found directly.
				if(table.Properties.ContainsKey(partialPath))
				{
					return table.Properties[partialPath];
				}
                else if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    if(table.Properties.ContainsKey(propertyName))
                    {
                        bool negation = (bool)table.Properties[propertyName];
                        return !negation;
                    }
                    else
                    {
                        throw new PathNotFoundException(partialPath + " -> " + propertyName);
                    }
                }
                else if(partialPath.Contains("["))
				{
                    // Brackets are removed from the whole segment, leaving "col=val", "a=x&b=y" or
                    // a plain index.
                    string indexPath = partialPath.Replace("[", "").Replace("]", "");
                    
                    //lambda path query
                    if(indexPath.Contains("&"))
                    {
                        // Only the first two '&' groups are used and any further groups are
                        // ignored. Example: "[Code=A{dot}1&Year=2020]" matches a row whose Code
                        // reads "A.1" and whose Year reads "2020".
                        string[] queryGroups = indexPath.Split('&');
                        string queryLeft = queryGroups[0];
                        string queryRight = queryGroups[1];

                        // If either side lacks '=', nothing matches here, and the segment ends at
                        // the PathNotFoundException thrown after the query branches.
                        if(queryLeft.Contains("=") && queryRight.Contains("="))
                        {
                            string[] queryLeftSplit = queryLeft.Split('=');
                            string[] queryRightSplit = queryRight.Split('=');

                            string columnQueryLeft = queryLeftSplit[0];
                            // "{dot}" stands for a period in the value, because a literal '.'
                            // would already have split the path into separate segments.
                            string valueQueryLeft = queryLeftSplit[1].Replace("{dot}",".");
                            string columnQueryRight = queryRightSplit[0];
                            string valueQueryRight = queryRightSplit[1].Replace("{dot}",".");

                            if(table.Columns.Contains(columnQueryLeft) && table.Columns.Contains(columnQueryRight))
                            {
                                foreach(DataLine dl in table)
                                {
                                    // Cells are compared as strings through Convert.ToString, so a
                                    // numeric cell holding 5 matches the text "5". The first
                                    // matching row in enumeration order wins.
                                    if(Convert.ToString(dl[columnQueryLeft]) == valueQueryLeft
                                        && Convert.ToString(dl[columnQueryRight]) == valueQueryRight)
                                    {
                                        return dl;
                                    }
                                }
                            }
                            else
                            {
                                // A column missing from the table throws at once with the index
                                // text. Known columns with no matching row fall through to the
                                // throw after the query branches.
                                throw new PathNotFoundException(indexPath);
                            }
                        }
                    }
                    else if(indexPath.Contains("="))
                    {
                        //path query
                        string[] querySplit = indexPath.Split('=');
                        string column = querySplit[0];
                        // Split on '=' keeps only the second piece, so "a=b=c" compares column a
                        // against "b".
                        string value = querySplit[1].Replace("{dot}",".");

                        if(table.Columns.Contains(column))
                        {
                            foreach(DataLine dl in table)
                            {
                                if(Convert.ToString(dl[column]) == value)
                                {
                                    return dl;
                                }
                            }
                        }
                        else
                        {
                            // Only the column name is reported here, unlike the no-match case
                            // below, which reports the whole segment.
                            throw new PathNotFoundException(column);
                        }
                    }
                    else
                    {
                        // With no '=' or '&', the bracket content must be an integer below Count;
                        // anything else reaches the throw below.
                        int intIndex = 0;
                        if(int.TryParse(indexPath, out intIndex))
                        {
                            if(intIndex < table.Count)
                            {	
                                return table[intIndex];
                            }
                        }
                    }
                    // This is reached when a query finds no row, when an '&' query is malformed,
                    // or when an index does not parse or is out of range.
                    throw new PathNotFoundException(partialPath);
                }
				else if(partialPath.Contains("@"))
				{
					// "@Count" on a Table returns the number of rows.
					string command = partialPath.Replace("@", "");
					if(command == "Count")
					{
						return table.Count;
					}
					else
					{
						throw new InvalidPathException("Unknown Command: " + partialPath);
					}
				}
				else
				{
					//look for the path in the table properties
					if(table.Properties.ContainsKey(partialPath))
					{
						return table.Properties[partialPath];
					}
					else
					{					
						// A bare segment that is not a property and carries no modifier raises
						// InvalidPathException, not PathNotFoundException.
						throw new InvalidPathException("Modifier expected on " + partialPath);
					}
				}	
				
			}

			else if(objectType == typeof(DataLine))
			{
				DataLine dataLine = model as DataLine;

				// A column name is tried first; a '!' anywhere in the segment then negates that
				// column's value, which must be a bool.
				if(dataLine.Columns.Contains(partialPath))
				{
					return dataLine[partialPath];
				}
                else if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    if(dataLine.Columns.Contains(propertyName))
                    {
                        bool negation = (bool)dataLine[propertyName];
                        return !negation;
                    }
                    else
                    {
                        throw new PathNotFoundException(partialPath + " -> " + propertyName);
                    }
                }
                else
                {
                    throw new PathNotFoundException(partialPath);
                }
				
			}
			else
			{
				// Any node type other than the four handled, including a plain value reached by an
				// earlier segment, stops the walk here.
				throw new PathNotFoundException(partialPath);
			}
			
		}
		
		/// <summary>
		/// Returns a boolean value that indicates if a path exists within the 
		/// message
		/// </summary>
		/// <param name="partialPath">The path to find</param>
		/// <param name="model">The kernelmessage object where the node should be found</param>
		/// <param name="retValue">The value found under the path</param>
		/// <returns></returns>
		private static bool ParsePartialPath(string partialPath, object model, out object retValue)
		{

			// retValue is cleared first so that every false return leaves null behind. PathExist
			// passes the same variable as model and as retValue; model already holds its copy of
			// the previous node, so clearing retValue does not affect it.
			retValue = null;

			// A previous segment may have produced null, and the walk then stops here with false
			// instead of failing on GetType.
			if(model == null)
			{
				return false;
			}

			//obtain type of the receiving object
			System.Type objectType = model.GetType();

			//Decides next action depending on the type
			if(objectType == typeof(Composite))
			{
				Composite composite = model as Composite;

				// The branches mirror the throwing overload, with false in place of each
				// exception. Both overloads need to change together, or PathExist and GetValue
				// will disagree about a path.
				if(composite.ContainsKey(partialPath))
				{
					retValue = composite[partialPath];
					return true;
				}
				else if(partialPath.Contains("["))
				{
					//array query
					string index = partialPath.Replace("[", "").Replace("]", "");
				
					int intIndex = 0;
					if(int.TryParse(index, out intIndex))
					{
						// An out-of-range index skips this return and reaches the final return
						// false at the end of the method.
						if(intIndex < composite.Count)
						{	
							retValue = composite[intIndex];
							return true;
						}
					}
					else
					{
						return false;

					}
				}
				else if(partialPath.Contains("@"))
				{
					string command = partialPath.Replace("@", "");
					if(command == "Count")
					{
						retValue = composite.Count;
						return true;
					}
					else
					{
						return false;
					}
				}
                else if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    if(composite.Properties.ContainsKey(propertyName))
                    {
                        // The bool cast can still throw for a property that is not boolean;
                        // PathExist catches that and reports false.
                        bool negation = (bool)composite.Properties[propertyName];
                        retValue = !negation;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if(composite.Properties.ContainsKey(partialPath))
                {
					retValue = composite.Properties[partialPath];
					return true;
				}

			
			}
			else if(objectType == typeof(Collection))
			{
				Collection collection = model as Collection;
				if(partialPath.Contains("!"))
				{
					//Negation modifier
					string propertyName = partialPath.Replace("!", "");
					if(collection.ContainsKey(propertyName))
					{
						bool negation = (bool)collection[propertyName];
						retValue = !negation;
						return true;
					}
					else if(collection.Properties.ContainsKey(propertyName))
					{
						bool negation = (bool)collection.Properties[propertyName];
						retValue = !negation;
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					// When a name is neither an entry nor a property, control leaves this block
					// and reaches the final return false.
					if(collection.ContainsKey(partialPath))
					{
						retValue = collection[partialPath];
						return true;
					}
					else if(collection.Properties.ContainsKey(partialPath))
					{
						retValue = collection.Properties[partialPath];
						return true;
					}
				}
				
			}
			else if(objectType == typeof(Table))
			{
				Table table = (Table)model;
			
				if(table.Properties.ContainsKey(partialPath))
				{
					retValue = table.Properties[partialPath];
					return true;
				}
                else if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    if(table.Properties.ContainsKey(propertyName))
                    {
                        bool negation = (bool)table.Properties[propertyName];
                        retValue = !negation;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if(partialPath.Contains("["))
				{
                    string indexPath = partialPath.Replace("[", "").Replace("]", "");
                    
                    //lambda path query
                    if(indexPath.Contains("&"))
                    {
                        string[] queryGroups = indexPath.Split('&');
                        string queryLeft = queryGroups[0];
                        string queryRight = queryGroups[1];

                        if(queryLeft.Contains("=") && queryRight.Contains("="))
                        {
                            string[] queryLeftSplit = queryLeft.Split('=');
                            string[] queryRightSplit = queryRight.Split('=');

                            string columnQueryLeft = queryLeftSplit[0];
                            string valueQueryLeft = queryLeftSplit[1].Replace("{dot}",".");
                            string columnQueryRight = queryRightSplit[0];
                            string valueQueryRight = queryRightSplit[1].Replace("{dot}",".");

                            if(table.Columns.Contains(columnQueryLeft) && table.Columns.Contains(columnQueryRight))
                            {
                                foreach(DataLine dl in table)
                                {
                                    if(Convert.ToString(dl[columnQueryLeft]) == valueQueryLeft
                                        && Convert.ToString(dl[columnQueryRight]) == valueQueryRight)
                                    {
                                        retValue = dl;
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else if(indexPath.Contains("="))
                    {
                        //path query
                        string[] querySplit = indexPath.Split('=');
                        string column = querySplit[0];
                        string value = querySplit[1].Replace("{dot}",".");

                        if(table.Columns.Contains(column))
                        {
                            foreach(DataLine dl in table)
                            {
                                if(Convert.ToString(dl[column]) == value)
                                {
                                    retValue = dl;
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        int intIndex = 0;
                        if(int.TryParse(indexPath, out intIndex))
                        {
                            if(intIndex < table.Count)
                            {	
                                retValue = table[intIndex];
                                return true;
                            }
                        }
                    }
                    // Reached when a query finds no row, an '&' query is malformed, or an index
                    // fails to parse or is out of range.
                    return false;
				}
				else if(partialPath.Contains("@"))
				{
					string command = partialPath.Replace("@", "");
					if(command == "Count")
					{
						retValue = table.Count;
						return true;
					}
					else
					{
						return false;
					}
				}
				else if(table.Properties.ContainsKey(partialPath))
				{
					retValue = table.Properties[partialPath];
					return true;
				}

				return false;
							
				
			}

			else if(objectType == typeof(DataLine))
			{
				DataLine dataLine = model as DataLine;

				if(dataLine.Columns.Contains(partialPath))
				{
					retValue = dataLine[partialPath];
					return true;
				}
                else if(partialPath.Contains("!"))
                {
                    //Negation modifier
                    string propertyName = partialPath.Replace("!", "");
                    if(dataLine.Columns.Contains(propertyName))
                    {
                        bool negation = (bool)dataLine[propertyName];
                        retValue = !negation;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }                
                else
                {
                    return false;
                }
				
			}
			else
			{
				return false;
			}
			

			// This return catches the fall-through from the Composite and Collection blocks, which
			// have no final else of their own.
			return false;
			
			
		}
		
		
		
		/// <summary>
		/// Returns a boolean value that expresses if the path given is a valid one
		/// in the context of the message.
		/// </summary>
		/// <param name="model">The message</param>
		/// <param name="path">The path</param>
		/// <returns>A Boolean value indicating if the node under the path exists</returns>
		public static bool PathExist(FrameBase model, string path)
		{

			bool exists = false;
			object value = null;

			// Everything runs inside the try, so a cast failure, an indexer exception or a null
			// path or model yields false instead of propagating.
			try
			{
				//obtain the node name
				string nodeName = string.Empty;

				if(model.Properties != null)
				{
					if(model.Properties.ContainsKey("Name"))
					{
						nodeName = model.Properties["Name"].ToString();
					}
					
				}

				//check to see if the path to address this method is to this object itself
				//and return true if it is
				if(path == "." || path == nodeName)
				{
					return true;
				}

				string[] partialPaths = path.Split(new char[]{'.'});
			
				value = model;
                for(int i = 0; i < partialPaths.Length; i++)
                {
                    // Each segment's result replaces value, which then becomes the node for the
                    // next segment. The first false stops the walk.
                    if(!ParsePartialPath(partialPaths[i], value, out value))
                    {
                        return false;
                    }
                }

			    // A path that resolves to a stored null is reported as missing.
			    if(value != null)
			    {
				    exists = true;
			    }
			
			}
			catch(Exception)
			{
				return false;
			}
			

			return exists;
		}

		/// <summary>
		/// Sets the value of a node in the message determined by the path
		/// specified.
		/// </summary>
		/// <param name="model">The message</param>
		/// <param name="path">The path of the node to change</param>
		/// <param name="value">The new value</param>
		public static void SetValue(FrameBase model, string path, object value)
		{
			// The path is divided into the parent path and the last segment. Example: "A.B.C"
			// gives parent "A.B" and last "C"; a single segment "X" gives parent ".", which
			// GetValue resolves to model itself.
			string[] partialPaths = path.Split(new char[]{'.'});

			System.Text.StringBuilder prePathBuilder = new System.Text.StringBuilder();
			for(int i = 0; i < partialPaths.Length - 1; i++)
			{
				prePathBuilder.Append(partialPaths[i] + ".");
			}

			if(prePathBuilder.Length >= 1)
			{
				prePathBuilder.Remove(prePathBuilder.Length -1, 1);
			}
			else
			{
				prePathBuilder.Append(".");
			}
		

			string lastPath = partialPaths[partialPaths.Length - 1];

			// Resolving the parent throws if the parent path does not exist. Only the last segment
			// is then used to decide what to write.
			object parentObject = KernelMessageUtils.GetValue(model, prePathBuilder.ToString());

			System.Type objectType = parentObject.GetType();

			if(objectType == typeof(Composite))
			{
				Composite parentComposite = (Composite)parentObject;

				// Properties are tried first, and only keys that already exist are overwritten; no
				// branch adds a new key or child.
				if(parentComposite.Properties.ContainsKey(lastPath))
				{
					parentComposite.Properties[lastPath] = value;
				}
				else
				{
					// A child can be replaced only by another FrameBase. Any other value for a
					// non-property name throws PathNotFoundException.
					FrameBase entry = value as FrameBase;

					if(entry != null)
					{
						if(parentComposite.ContainsKey(lastPath))
						{
							// Remove and Add are done under the composite's SyncRoot so the key is
							// never observed missing between the two steps. The new entry goes in
							// under the same key.
							lock(parentComposite.SyncRoot)
							{
								parentComposite.Remove(parentComposite[lastPath]);
								parentComposite.Add(lastPath, entry);
							}
						}
						else
						{
                            throw new PathNotFoundException(path);
						}
					}
					else
					{
						throw new PathNotFoundException(path);
					}
				}
			}
			else if(objectType == typeof(Collection))
			{
				Collection parentCollection = parentObject as Collection;

				// Collection entries are tried before Properties, the same order GetValue uses to
				// read them.
				if(parentCollection.ContainsKey(lastPath))
				{
					parentCollection[lastPath] = value;
				}
				else if(parentCollection.Properties.ContainsKey(lastPath))
				{
					parentCollection.Properties[lastPath] = value;
				}
				else
				{
					throw new PathNotFoundException(path);
				}
			}
			else if(objectType == typeof(Table))
			{
				Table parentTable = (Table)parentObject;

				if(parentTable.Properties.ContainsKey(lastPath))
				{
					parentTable.Properties[lastPath] = value;
				}
				else
				{
				
					if(lastPath.Contains("["))
					{
						// Only a plain numeric index is accepted here. A query such as "[Code=A]"
						// makes Convert.ToInt32 throw FormatException.
						string strRowNumber = lastPath.Replace("[", "").Replace("]", "");
						
						// The value's text is split on commas into the row's fields. Example:
						// "1,x,3" becomes {"1","x","3"}, which FromArray loads into that row.
						string[] valueParts = value.ToString().Split(new char[]{','});

						parentTable[Convert.ToInt32(strRowNumber, CultureInfo.InvariantCulture)].FromArray(valueParts);
						
					}
					else
					{
						throw new PathNotFoundException(path);
					}
					
				}
			}
			// The four types are exact and distinct, so at most one branch runs. A parent of any
			// other type is left unchanged and no exception is raised.
			if(objectType == typeof(DataLine))
			{
				DataLine parentRow = parentObject as DataLine;

				// Only an existing column can be set; values are not created for unknown names.
				if(parentRow.Columns.Contains(lastPath))
				{
					parentRow[lastPath] = value;
				}
				else
				{		
					throw new PathNotFoundException(path);					
				}

			}

		}

		/// <summary>
		/// Test to see if two objects are compatible
		/// </summary>
		/// <param name="stored"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static bool CompatibleTypes(object stored, object target)
		{
			return KernelMessageUtils.CompatibleTypes(stored, target, false);
		}

		/// <summary>
		/// Test to see if two objects are compatible and if flex then relax unknown type checking.
		/// </summary>
		/// <param name="stored"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static bool CompatibleTypes(object stored, object target, bool flex)
		{
			// A null stored value is compatible with anything. target is dereferenced next, so it
			// must not be null.
			if(stored == null)
			{
				return true;
			}

			Type tTarget = target.GetType();
			Type tStored = stored.GetType();

			// With flex, a few value types are compared by type name against a list of accepted
			// target types; every other stored type still needs an exact type match.
			if(flex)
			{
				//only check problematic types
				switch(tStored.Name)
				{
					case "Byte":
						return tTarget.Name.Equals("Byte");
					case "SByte":
						return tTarget.Name.Equals("SByte");
					case "DateTime":
						return tTarget.Name.Equals("DateTime");
					case "Decimal":
						// A Decimal stored value accepts every target except String and a plain
						// Object.
						return !(tTarget.Name.Equals("String") || tTarget.Name.Equals("Object"));
					case "Single":
						return (tTarget.Name.Equals("Single") || tTarget.Name.Equals("Int16") || tTarget.Name.Equals("Int32") 
							|| tTarget.Name.Equals("SByte") || tTarget.Name.Equals("UInt16") || tTarget.Name.Equals("UInt32"));
					case "Double":
						return (tTarget.Name.Equals("Double") || tTarget.Name.Equals("Single") || tTarget.Name.Equals("Int16") 
							|| tTarget.Name.Equals("Int32") || tTarget.Name.Equals("SByte") || tTarget.Name.Equals("UInt16") 
							|| tTarget.Name.Equals("UInt32"));
					case "Int16":
						return (tTarget.Name.Equals("Int16") || tTarget.Name.Equals("SByte"));
					case "Int32":
						// Example: stored Int32 with target Int16 gives true, while stored Int16
						// with target Int32 gives false, because only the listed target names are
						// accepted.
						return (tTarget.Name.Equals("Int32") || tTarget.Name.Equals("Int16") || tTarget.Name.Equals("SByte"));
					case "Int64":
						return (tTarget.Name.Equals("Int64") || tTarget.Name.Equals("Int32") || tTarget.Name.Equals("Int16") || tTarget.Name.Equals("SByte"));
					case "UInt16":
						return (tTarget.Name.Equals("UInt16") || tTarget.Name.Equals("SByte"));
					case "UInt32":
						return (tTarget.Name.Equals("UInt32") || tTarget.Name.Equals("UInt16") || tTarget.Name.Equals("SByte"));
					case "UInt64":
						return (tTarget.Name.Equals("UInt64") || tTarget.Name.Equals("UInt32") || tTarget.Name.Equals("UInt16") || tTarget.Name.Equals("SByte"));
					default:
						return Object.Equals(tTarget, tStored);
				}
			}
			else
			{
				// Without flex, even Int32 against Int16 is incompatible.
				return Object.Equals(tTarget, tStored);
			}
		}

		/// <summary>
		/// Maps C# keyword type names to framework names. Example: "int" gives "System.Int32",
		/// "long" gives null, and a null or empty name is returned unchanged.
		/// </summary>
		public static string GetSysTypeName(string name)
		{
			if(!string.IsNullOrEmpty(name))
			{
				switch(name)
				{
					case "short":	return "System.Int16";
					case "ushort":  return "System.UInt16";
					case "int":		return "System.Int32";
					case "uint":	return "System.UInt32";
					case "float":	return "System.Single";
					case "double":	return "System.Double";
					case "string":	return "System.String";
					case "bool":	return "System.Boolean";
					default:		return null;
				}
			}

			return name;
		}
			
	}
}
