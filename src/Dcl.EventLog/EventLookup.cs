using System;
using System.Xml;
using System.Text;
using System.IO;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The EventLookup class looks up for texts connected to event logs.
	/// </summary>
	internal abstract class EventLookup
	{
		/// <summary>
		/// Local folder where file languages are stored when initialized.
		/// </summary>
		static string _sLocalDirectory;
		/// <summary>
		/// Local registry path, either obtained from Controller or from a local copy of registry xml file.
		/// </summary>
		static string _sLocalRegPath;
		/// <summary>
		/// Remote registry path.
		/// </summary>
		static string _sRemoteRegPath;
		/// <summary>
		/// Local domain path, either obtained from Controller or from a local copy of registry xml file.
		/// </summary>
		static string _sLocalDomainPath;
		/// <summary>
		/// Remote release path.
		/// </summary>
		static string _sRemoteReleasePath;
		/// <summary>
		/// Remote domain path, post path obtained from local copy of registry xml file.
		/// </summary>
		static string _sRemoteDomainPostPath;
		/// <summary>
		/// Contains the uploaded titles.
		/// </summary>
		static EventLogFiles _titleFiles;
		/// <summary>
		/// Contains the uploaded domains.
		/// </summary>
		static EventLogFiles _domainFiles;
		/// <summary>
		/// List of uploaded title files, which contains max value, min value of event id, domain name and path containing message.
		/// </summary>
		static DescrFile[] _descrFiles;
		// Remember if this class was initialized or not.
		static bool _bInitialized = false;
		/// <summary>
		/// Contains all titles for the current language that is connected to the controller. Will always be loaded if language changes.
		/// </summary>
		static EventText _titles = null;
		static string _language = "en";
		static string _currlanguage = null;


		/// <summary>
		/// EventLookup Class constructor.
		/// </summary>
		private EventLookup()
		{
			// Private constructor - no instance of EventLookup class can be created.
		}

		/// <summary>
		/// Drops the loaded titles and the current language, so the next Init reloads titles even
		/// for the same language. _domainFiles and the description-file slots are left as they are.
		/// </summary>
		public static void Close()
		{
			if (_titles != null)
			{
				_titles.Dispose();
				_titles = null;
			}
			_titleFiles = null;
			_currlanguage = null;
			_bInitialized = false;
		}

		#region EventLog text files (titles) for messages on Event Log Server Window are loaded to _titleFiles

		/// <summary>
		/// Loads the titles into the titles array.
		/// </summary>
		/// <returns>
		/// </returns>
		public static int LoadTitles()
		{
			// Does nothing until Init has created _titleFiles. Each Title element needs non-empty
			// domain and number attributes; an element missing either is traced and skipped, and
			// reading goes on. The whole element, markup included, is stored so GetTitle can fill
			// in its arg elements later.
			if (_titleFiles != null)
			{
				// Get an XmlTestReader and read the file.
				XmlTextReader reader = null;

				// Temporary values.
				string sDomain = string.Empty;
				string sNumber = string.Empty;

				try
				{
					for (int i=0; i<_titleFiles.Count; i++)
					{
						// A failure inside one file is traced and handed to ExceptionHelp with
						// that file's path.
						try
						{
							// Read the path element.
							reader = new XmlTextReader(new StreamReader(_titleFiles[i].ToString()));

							if (reader != null)
							{
								// No external DTDs or entities are resolved while reading the
								// file.
								reader.XmlResolver = null;
								while (reader.Read())
								{
									// Find a node.
									if (reader.NodeType == XmlNodeType.Element && reader.Name == "Title")
									{
										// Look for attribute "domain".
										sDomain = reader.GetAttribute("domain");
										if (sDomain == null || sDomain == string.Empty)
										{
											NetTrace.Write("[Dcl.EventLog] Missing or empty attribute 'domain' - file: {0} line: {1} column: {2}\n", _titleFiles[i], reader.LineNumber, reader.LinePosition);
											continue;
										}
										// Look for attribute "number".
										sNumber = reader.GetAttribute("number");
										if (sNumber == null || sNumber == string.Empty)
										{
											NetTrace.Write("[Dcl.EventLog] Missing or empty attribute 'number' - file: {0} line: {1} column: {2}\n", _titleFiles[i], reader.LineNumber, reader.LinePosition);
											continue;
										}

										// A non-numeric domain or number throws here, which ends
										// reading of the rest of this file in the catch below.
										int domain = Int32.Parse(sDomain);
										int number = Int32.Parse(sNumber);
										// ReadOuterXml moves the reader past the element, so the
										// next Read continues after this Title.
										string title = reader.ReadOuterXml();

										_titles.AddText(domain, number, title);
									}
								}
							}
							else
							{
								NetTrace.Write("[Dcl.EventLog] EventLookup.LoadTitles() Could not create XmlTextReader() from file: '{0}'\n", _titleFiles[i]);
							}
						}
						catch (Exception e)
						{
							NetTrace.Write("[Dcl.EventLog] LoadTitles() File: '{0}', Exception: '{1}'\n", _titleFiles[i], e.Message);
							ExceptionHelp.GenerateException("EventLookup.cs", "LoadTitles", e, (string)_titleFiles[i]);
						}
					}
				}
				catch (Exception e)
				{
					NetTrace.Write("[Dcl.EventLog] LoadTitles() Exception: '{0}'\n", e.Message);
					ExceptionHelp.GenerateException("EventLookup.cs", "LoadTitles", e);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
			return 0;
		}

		#endregion

		/// <summary>
		/// The binary title cache is used only on Windows CE.
		/// </summary>
		private static bool UseTitleCache
		{
			get
			{
				return Environment.OSVersion.Platform == PlatformID.WinCE;
			}
		}

		/// <summary>
		/// Initializes the EventLookup class. This method also calls some needed methods
		/// for preparing for EventLookup to regurgitate texts. The texts returned dpends
		/// on the argument language.
		/// </summary>
		/// <param name="language">
		/// </param>
		public static void Init(string language)
		{
			try
			{
				FileSystem fs = null;

				try
				{
					// On the desktop, paths point straight into the release language folder. On
					// Windows CE, files are copied into /Temp/ with the language as a name prefix,
					// e.g. language "de" gives /Temp/de_elog_domains.xml, while remote paths keep
					// their (INTERNAL$)/(RELEASE$) form for Upload.
					if (Environment.OSVersion.Platform != PlatformID.WinCE)
					{
						fs = new FileSystem();
						//these are the local paths
						string sReleasePath = fs.ConvertFilePath("(RELEASE$)/language/");
						_sLocalDirectory = sReleasePath + language + @"/Controller/elog/";
						_sLocalRegPath = fs.ConvertFilePath("(INTERNAL$)/elogtext_registry.xml");

						//local registry path and remote path is the same
						//needs to upload the registry file
						_sRemoteRegPath = _sLocalRegPath;

						//remote path for the domains file
						_sRemoteDomainPostPath = @"/Controller/Elog/elog_domains.xml";
						_sLocalDomainPath = sReleasePath + language + _sRemoteDomainPostPath;
						_sRemoteReleasePath = sReleasePath;
					}
					else
					{
						_sLocalDirectory = @"/Temp/";
						_sLocalRegPath = @"/Temp/elogtext_registry.xml";
						_sRemoteRegPath = @"(INTERNAL$)/elogtext_registry.xml";
						_sLocalDomainPath = @"/Temp/" + language + @"_elog_domains.xml";
						_sRemoteReleasePath = @"(RELEASE$)/language/";
						_sRemoteDomainPostPath = @"/Controller/Elog/elog_domains.xml";
					}

					// A null or empty language keeps the previous _language, initially "en"; the
					// paths above still use the argument as given.
					if (language != null && language.Length > 0)
					{
						_language = language;
					}

					bool loadFromCache = false;
					// One cache file per language under \temp\elogcache\, named after the
					// language.
					if (UseTitleCache && System.IO.File.Exists(@"\temp\elogcache\" + language))
					{
						NetTrace.Write("[Dcl.EventLookup] Load titles from cache - {0}\n", System.Environment.TickCount);
						_titleFiles = new EventLogFiles();
						_domainFiles = new EventLogFiles();
						_titles = new EventText((int) EventLog.DomainType.NoOfDomains);
						using (BinaryReader reader = new BinaryReader(System.IO.File.Open(@"\temp\elogcache\" + language, FileMode.Open)))
						{
							// The file lists stay empty on this path because the cache only holds
							// titles. A failed load falls through to the XML path below.
							loadFromCache = _titles.Load(reader);
						}
					}
					if (!loadFromCache)
					{
						// Evaluates current language
						if (_currlanguage == null || _currlanguage != language)
						{
							if (fs == null)
								fs = new FileSystem();

							// Dispose titles
							if (_titles != null)
							{
								_titles.Dispose();
								_titles = null;
								_currlanguage = null;
							}

							// Must set titlefiles to null to make sure the path to the title-
							// files are updated.
							_titleFiles = null;
                            
							int titleFileCount = 0;

							// Uploads title files.
							Upload(_sRemoteRegPath, _sLocalRegPath, fs);

							_titleFiles = new EventLogFiles();
							_domainFiles = new EventLogFiles();

							// No title files aborts Init with a GeneralException; _titles is null
							// and _bInitialized stays false, so lookups return empty results.
							titleFileCount = GetTitleFiles(fs);
							if (titleFileCount <= 0)
								throw new GeneralException(String.Format("Number of title files = {0}.", titleFileCount), "Init", "Dcl.Eventlog/EventLookup.cs");
							
							// Read the titles.
							_titles = new EventText((int) EventLog.DomainType.NoOfDomains);
							if (LoadTitles() < 0)
								throw new GeneralException(String.Format("EventLookup.LoadTitles returned error."), "Init", "Dcl.Eventlog/EventLookup.cs");

							// The cache is written only after loading from XML; FileMode.Create
							// replaces an older cache file for the language.
							if (UseTitleCache)
							{
								// Write title cache
								System.IO.Directory.CreateDirectory(@"\temp\elogcache");
								using (BinaryWriter writer = new BinaryWriter(System.IO.File.Open(@"\temp\elogcache\" + language, FileMode.Create)))
								{
									_titles.Save(writer);
								}
							}
						}

						_currlanguage = language;
					}
				}
				finally
				{
					if (fs != null)
						fs.Dispose();
				}

				// Both description-file slots are emptied on every Init, dropping paths cached for
				// a previous language.
				_descrFiles = new DescrFile[2];

				// Set only after every step above succeeded.
				_bInitialized = true;
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException("EventLookup.cs", "Init", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "Init", e);
			}
		}

		/// <summary>
		/// Main method. Retrieves a title with the domain and the id as arguments.
		/// The method returns a string with the complete title, or null if the
		/// title could not be found.
		/// GetTitle retrieves the title from the EventText database located in the PC SDK.
		/// </summary>
		/// <param name="Domain">
		/// Identifies which domain the title should be retrieved from.
		/// </param>
		/// <param name="Id">
		/// Identifies which title should be retrieved.
		/// </param>
		/// <param name="Args"></param>
		/// <returns>
		/// The title with the correct title, or string.Empty if not found.
		/// </returns>
		public static string GetTitle(EventLog.DomainType Domain, int Id, object[] Args)
		{
			string title = string.Empty;
			XmlTextReader titleReader = null;

			try
			{
				// Before Init this returns string.Empty instead of throwing.
				if (!_bInitialized)
				{
					NetTrace.Write("[Dcl.EventLog] EventLookup.GetTitle('{0}', '{1}') The method used before initialized.\n", Id, Domain);
					return title;
				}

				string titleString = _titles.GetText(Domain, Id);
				if (titleString != null && titleString.Length > 0)
				{
					// Line breaks are stripped before the stored element is parsed again, so they
					// do not reach the title text.
					titleString = titleString.Replace("\n",string.Empty);
					titleString = titleString.Replace("\r",string.Empty);
				}

				if (titleString != null && titleString.Length > 0)
				{
					NameTable nt = new NameTable();
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
					XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.Default);
					// The stored Title element is parsed as a fragment; ParseInArgs reads it up to
					// the closing Title.
					titleReader = new XmlTextReader(titleString, System.Xml.XmlNodeType.Element, context);

					if (titleReader != null)
					{
						titleReader.WhitespaceHandling = WhitespaceHandling.None;
						title = ParseInArgs(titleReader, "Title", Args);
					}
					else
					{
						NetTrace.Write("[Dcl.EventLog] GetTitle({0}, {1}, ...) Could not create XmlTextReader() from text: '{2}'\n", Domain, Id, titleString);
					}
				}
				else
				{
					NetTrace.Write("[Dcl.EventLog] GetTitle({0}, {1}, ...) Failed to get title from EventText database...\n", Domain, Id);
				}
			}
			catch (Exception e)
			{
				NetTrace.Write("[Dcl.EventLog] GetTitle({0}, {1}, ...) Exception: '{2}'\n", Domain, Id, e.Message);
				ExceptionHelp.GenerateException("EventLookup.cs", "GetTitle", e);
			}
			finally
			{
				if (titleReader != null)
					titleReader.Close();
			}

			return title;
		}

		#region Description, actions, consequences and causes connected to event logs are loaded to _descrFiles. Can also be fetched from _titles.

		/// <summary>
		/// Get the message.
		/// </summary>
		/// <param name="Domain">
		/// </param>
		/// <param name="Id">
		/// </param>
		/// <param name="Args">
		/// </param>
		/// <returns></returns>
		public static Message GetMessage(EventLog.DomainType Domain, int Id, object [] Args)
		{
			Message msg = null;
			try
			{
				// Created first, so early returns give the caller a Message with empty fields
				// rather than null.
				msg = new Message(string.Empty, string.Empty);
				bool found = false;

				string sId = Id.ToString();
				string sDomain = ((int)Domain).ToString();
				string sPath = string.Empty;
				if (!_bInitialized)
				{
					NetTrace.Write("[Dcl.EventLog] EventLookup.GetMessage('{0}', '{1}') The method used before initialized.\n", Id, Domain);
					return msg;
				}

				//searches if the given domain and Id match to any of the uploaded title files
				for (int i=0;i<_descrFiles.Length;i++)
				{
					if (_descrFiles[i].Domain == sDomain &&
						_descrFiles[i].Min <= Id && 
						_descrFiles[i].Max >= Id)
					{
						sPath = _descrFiles[i].Path;
						found = true;
						break;
					}
				}

				if (found == false)
				{
					//searchs for the file that contains the Id and the domain
					int iMax=0;
					int iMin=0;
					string sFullPath = string.Empty;
					// FindFile looks for a registry entry of this domain whose min..max range
					// holds Id, e.g. min 10 and max 50 match Id 10 through 50.
					string sFilename = FindFile(sDomain, Id, ref sFullPath, ref iMin, ref iMax);
					if (sFilename != null && sFilename.Length > 0)
					{
						if (Environment.OSVersion.Platform != PlatformID.WinCE)
						{
							sPath = sFullPath;
						}
						else
						{
							// Example: language "en" and file name "x.xml" give _sLocalDirectory +
							// "en_x.xml".
							sPath = _sLocalDirectory + _language + '_' + sFilename;
						}
						FileSystem fs = new FileSystem();
						try
						{
							Upload(sFullPath, sPath, fs);
						}
						finally
						{
							if (fs != null)
								fs.Dispose();
						}

						// The range is cached so later ids inside it reuse this file.
						AddToDescrList(sPath, sDomain, Id, iMax, iMin);
					}
				}

				// An empty path means no file was found; the message keeps its empty fields.
				if (sPath.Length > 0)
				{
					// Provide XPath expression to Tag array.
					string[] Tag = new string[4];
					Tag[0] = "Description";
					Tag[1] = "Consequences";
					Tag[2] = "Causes";
					Tag[3] = "Actions";

					string[] temp = RetrieveMessage(Tag, sPath, sDomain, sId, Args);
						
					// The tag order fixes the result slots: 0 Description, 1 Consequences, 2
					// Causes, 3 Actions. Description and Actions become null when the message
					// lacks the element; Causes and Consequences then keep string.Empty.
					msg.Description = temp[0];
					msg.Actions = temp[3];
					if (temp[1] != null)
						msg.Consequences = temp[1];
					if (temp[2] != null)
						msg.Causes = temp[2];
				}
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException("EventLookup.cs", "GetMessage", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "GetMessage", e);
			}

			return msg;
		}

		#endregion	//Event log files
		#region Methods for getting paths to the event log files

		/// <summary>
		/// This method searches the registry for files with event logs containing with the in argument "name" as tag.
		/// The event logs are sent in as argument "files". This function supports multiple sources of event logs.
		/// </summary>
		/// <param name="fs">
		/// </param>
		/// <param name="name">
		/// Name of the tag for the logs we are looking for.
		/// </param>
		/// <param name="files">
		/// The logs are returned in this array.
		/// </param>
		/// <returns>
		/// Number of files found.
		/// </returns>
		private static int GetFiles(FileSystem fs, string name, EventLogFiles files)
		{
			// count is raised before the upload, so entries skipped after a failed upload are
			// counted but not added to files.
			int count = 0;

			// Used for storing the entries in the registry file
			string sFilename = string.Empty;
			string sFilepath = string.Empty;
			string sPath = string.Empty;
			string sFullPath = string.Empty;

			// Get an XmlTestReader and read the file.
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(new StreamReader(_sLocalRegPath));
				if (reader != null)
				{
					reader.XmlResolver = null;
					while (reader.Read())
					{
						// Find element.
						if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
						{
							sFilename = ExtractPath(ref reader, out sFullPath, _language);
							
							count++;

							// The desktop reads the file in place; Windows CE copies it to a
							// language-prefixed name in the local directory.
							if (Environment.OSVersion.Platform != PlatformID.WinCE)
							{
								sPath = sFullPath;
							}
							else
							{
								sPath = _sLocalDirectory + _language + '_' + sFilename;
							}

							try
							{
								Upload(sFullPath, sPath, fs);
							}
							catch (GeneralException ge)
							{
								// A file missing for the requested language is retried with the
								// English path of the same entry. On Windows CE the English copy
								// keeps the local name with the requested language's prefix. An
								// error from this retry ends the whole scan; any other upload
								// error skips only this entry.
								if (ge.HResult == FileSystem.FILE_NOT_FOUND)
								{
									//use english as fallback
									sFilename = ExtractPath(ref reader, out sFullPath, "en");
									if (Environment.OSVersion.Platform != PlatformID.WinCE)
									{
										sPath = sFullPath;
									}
									Upload(sFullPath, sPath, fs);
								}
								else
								{
									ExceptionHelp.TraceHandledSystemExceptions("EventLookup.cs", "GetFiles", ge, string.Format("Failed to upload {0}", sFullPath));
									continue;
								}
							}

							files.Add(sPath);
						}
					}
				}
				else
				{
					NetTrace.Write("[Dcl.EventLog] EventLookup.GetFiles() Could not create XmlTextReader() from file: '{0}'\n", _sLocalRegPath);
					throw new GeneralException(String.Format("GetFiles in EventLookup.cs. Failed to create XmlTextReader"), "GetFiles", "Dcl.Eventlog/EventLookup.cs");
				}
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException("EventLookup.cs", "GetTitleFiles", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "GetTitleFiles", e);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			
			return count;
		}

		/// <summary>
		/// Fetches a list of title files from the Controller.
		/// </summary>
		/// <returns>
		/// The number of titles.
		/// </returns>
		private static int GetTitleFiles(FileSystem fs)
		{
			int count = 0;

			try
			{
				// Search for tag 'title' in the locally uploaded registry file.
				count = GetFiles(fs, "titles", _titleFiles);
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException("EventLookup.cs", "GetTitleFiles", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "GetTitleFiles", e);
			}

			return count;
		}

		/// <summary>
		/// Copies a file from the file service on the controller to the internal ram on the pendant
		/// </summary>
		/// <param name="sSrc"></param>
		/// <param name="sDest"></param>
		private static void Upload(string sSrc, string sDest, FileSystem fs)
		{
			// Thrown before the try, so this InternalException is not passed through
			// ExceptionHelp.
			if (fs == null)
				throw new InternalException(String.Format("Upload in EventLookup.cs. fs == null"), "Upload", "Dcl.Eventlog/EventLookup.cs");

			try
			{
				// Files are copied only on Windows CE or with a Conceal controller; otherwise they
				// are read where they are and nothing happens here.
				if (Environment.OSVersion.Platform == PlatformID.WinCE || DclBase.ControllerType == ControllerType.Conceal)
				{
					// Dots are trimmed from both ends of both paths, e.g. "./a.xml" becomes
					// "/a.xml".
					char[] toTrim = ".".ToCharArray();
					sSrc = sSrc.Trim(toTrim);
					sDest = sDest.Trim(toTrim);

					// Equal paths mean the file is already local. An existing destination is never
					// overwritten, so an older copy stays in use.
					if (sSrc != sDest)
					{
						if (!File.Exists(sDest))
						{
							fs.GetFileUsingPath(sSrc, sDest);
						}
					}
				}
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException("EventLookup.cs", "Upload", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "Upload", e);
			}
		}

		#endregion
		#region Parsing methods for evt files

		/// <summary>
		/// This method parses a message, and puts the correct values in place for $arg attributes.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="Tag"></param>
		/// <returns></returns>
		private static string ParseInArgs(XmlTextReader reader, string Tag, object[] Args)
		{
			// Reads from the reader's current position until the end of Tag or a Message element.
			// Text is appended, each arg element is replaced by an argument, and ListHeader,
			// ListItem and p each start a new line.
			string text = null;

			try 
			{			
				StringBuilder sb = new StringBuilder();
			
				bool done = false;
				string ordinal = String.Empty;
				while (reader.Read()) 
				{
					switch (reader.NodeType) 
					{
						case XmlNodeType.Element:
							// Find attribute "name".
							if (reader.Name == "arg") 
							{
								ordinal = reader.GetAttribute("ordinal");
								// Ordinals are 1-based: ordinal "1" takes Args[0]. A missing,
								// non-numeric or out-of-range ordinal throws and goes to
								// ExceptionHelp.
								sb.Append(Args[int.Parse(ordinal) - 1]);
							}
							else if(reader.Name == "ListHeader")
							{
								sb.Append("\r\n");
							}
							else
							if(reader.Name == "ListItem")
							{
								sb.Append("\r\n");
							}
							else
							if(reader.Name == "p")
							{
								sb.Append("\r\n");
							}
							else
							if(reader.Name == "Message")
							{
								done = true;
							}
							break;
				
						case XmlNodeType.Text:
							text = reader.Value;
							if(text != null && text.Length != 0)
							{
								// Xml4ce xml reader bug work around
								text = text.Replace("\n",string.Empty);
								text = text.Replace("\r",string.Empty);
								// Tabs become spaces, then runs of spaces collapse to one, e.g.
								// "a\t\t b" becomes "a b".
								text = text.Replace("\t"," ");

								// Xml4ce xml reader bug work around
								int origLength;
								do
								{
									origLength = text.Length;
									text = text.Replace("  "," ");
								} while(text.Length != origLength);
							}
							else
							{
								text = string.Empty;
							}
							sb.Append(text);
							break;
							 
						case XmlNodeType.EndElement:
							// Check if the "name" element.
							if (reader.Name == Tag || reader.Name == "Message") 
							{
								done = true;
							}
							break;
						
						case XmlNodeType.Attribute:
							break;
					}

					if(done)
						break;
				}

				text = sb.ToString();
				// Removes the single space left after a line break, e.g. "\r\n text" becomes
				// "\r\ntext".
				text = text.Replace("\r\n "  , "\r\n");
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "ParseInArgs", e);
			}

			return text;
		}

		/// <summary>
		/// Retrieves a message from the file path with the domain nr and the id nr.
		/// </summary>
		/// <param name="tags"></param>
		/// <param name="path"></param>
		/// <param name="sDomain"></param>
		/// <param name="sId"></param>
		/// <param name="Args"></param>
		/// <returns></returns>
		private static string[] RetrieveMessage(string[] tags, string path, string sDomain, string sId, object[] Args)
		{
			// Get an XmlTestReader and read the file.
			XmlTextReader r = null;
			// Finds the first Domain element whose domainNo equals sDomain, then the first Message
			// after it whose number equals sId, and fills one slot per tag. Slots stay null for
			// missing tags, and all of them when the domain or message is absent.
			XmlTextReader reader = null;
			string sLocalId = null;
			bool correctDomain = false;

			string[] temp = new string[tags.Length];

			try
			{
				r = new XmlTextReader(new StreamReader(path));
				if (r != null)
				{
					r.XmlResolver = null;
					//looks for the correct domain nr
					while (r.Read())
					{
						// Find element.
						if (r.NodeType == XmlNodeType.Element && r.Name == "Domain" 
							&& r.GetAttribute("domainNo") == sDomain)
						{
							correctDomain = true;
							break;
						}
					}

					if (correctDomain == false)
					{
						NetTrace.Write("[Dcl.EventLog] RetrieveMessage() Domain '{0}' was not found in file '{1}'\n", sDomain, path);
						return temp;
					}

					//searches for the correct id nr
					while (r.Read())
					{
						if (r.NodeType == XmlNodeType.Element && r.Name == "Message")
						{
							sLocalId = r.GetAttribute("number");
							// Numbers are compared as text, so "0042" does not match Id 42.
							if (sLocalId != sId)
							{
								// Skip jumps over the whole non-matching message instead of
								// walking its children.
								r.Skip();
								continue;
							}
							else
							{
								string str = r.ReadOuterXml();
								if (str != null && str.Length > 0)
								{
									//creates a nametable, for not writing in the documentation each time
									NameTable nt = new NameTable();
									XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);

									XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.Default);

									// Fetches the values from the tag
									for (int i=0;i<tags.Length;i++)
									{
										// Each tag gets a fresh reader, because a search consumes
										// the fragment; the order of tags inside the message does
										// not matter.
										reader = new XmlTextReader(str, System.Xml.XmlNodeType.Element, context);

										while (reader.Read()) 
										{
											if (reader.NodeType == XmlNodeType.Element && reader.Name == tags[i])
											{
												temp[i] = ParseInArgs(reader, tags[i], Args);
												break;
											}
										}

										if (reader != null)
										{
											reader.Close();
											reader = null;
										}
									}
									break;
								}
							}
						}
					}
				}
				else
				{
					NetTrace.Write("[Dcl.EventLog] EventLookup.RetrieveMessage() Could not create XmlTextReader() from file: '{0}'\n", path);
					return null;
				}
			}
			catch (Exception e)
			{
				NetTrace.Write("[Dcl.EventLog] RetrieveMessage('{0}', '{1}', '{2}')\n", path, sDomain, sId);
				ExceptionHelp.GenerateException("EventLookup.cs", "RetrieveMessage", e);
			}
			finally
			{
				if (r != null)
					r.Close();

				if (reader != null)
					reader.Close();
			}

			return temp;
		}
		
		#endregion
		#region Help methods for retrieving the correct file

		/// <summary> 
		/// This methods finds the filename.evt in th registry which contains an event log with the the specific domain and id.
		/// If the file is not found, then null is returned.
		/// </summary>
		/// <param name="sDomain"></param>
		/// <param name="Id"></param>
		/// <param name="iMax"></param>
		/// <param name="iMin"></param>
		/// <param name="sPath"></param>
		/// <returns></returns>
		private static string FindFile(string sDomain, int Id, ref string sPath, ref int iMin, ref int iMax)
		{
			// Used for storing the entries in the registry file
			string sMaxId = string.Empty;
			string sMinId = string.Empty;
			string sFilename = string.Empty;
			// Cleared first so a miss returns an empty path together with the empty file name.
			sPath = string.Empty;

			// Get an XmlTestReader and read the file.
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(new StreamReader(_sLocalRegPath));
				if (reader != null)
				{
					reader.XmlResolver = null;
					while (reader.Read())
					{
						// Find element.
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "entry" && 
							reader.GetAttribute("domain_no") == sDomain)
						{
							// A present but empty min or max ends the search with no file; a
							// missing attribute is null and makes Int32.Parse throw. iMin and iMax
							// are written even for entries whose range does not match.
							sMinId = reader.GetAttribute("min");
							if (sMinId == string.Empty)
							{
								NetTrace.Write("[Dcl.EventLog] EventLookup.FindFile('{0}', '{1}') Min attribute empty\n", sDomain, Id);
								return sFilename;
							}
							iMin = Int32.Parse(sMinId);

							sMaxId = reader.GetAttribute("max");
							if (sMaxId == string.Empty)
							{
								NetTrace.Write("[Dcl.EventLog] EventLookup.FindFile('{0}', '{1}') Max attribute empty\n", sDomain, Id);
								return sFilename;
							}
							iMax = Int32.Parse(sMaxId);

							if (iMin <= Id && iMax >= Id)
							{
								sFilename = ExtractPath(ref reader, out sPath, _language);
								break;
							}

							// Skip moves past the rest of this entry before the next one is
							// examined.
							reader.Skip();
						}
					}					
				}
				else
				{
					NetTrace.Write("[Dcl.EventLog] EventLookup.FindFile('{0}', '{1}') Could not create XmlTextReader() from file: '{2}'\n", sDomain, Id, _sLocalRegPath);
					return sFilename;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "FindFile", e);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			return sFilename;
		}

		/// <summary>
		/// This methods sets up the correct search path for the controller or for the pc sdk and sets the correct postpath depending on the
		/// sPath argument. 
		/// </summary>
		/// <param name="sPath"></param>
		/// <param name="reader"></param>
		/// <param name="sFullPath"></param>
		/// <returns></returns>
		private static string ExtractPath(ref XmlTextReader reader, out string sFullPath, string language)
		{
			string sFilename = string.Empty;
			sFullPath = string.Empty;

			try
			{
				// Reads prepath and postpath from the element the reader is on, so the caller must
				// not move the reader first. Empty attributes are only traced; a missing one is
				// null and adds nothing to the path.
				if (reader != null)
				{
					string prepath = reader.GetAttribute("prepath");
					if (prepath == string.Empty)
					{
						NetTrace.Write("[Dcl.EventLog] EventLookup.FindPath() 'prepath' attribute empty\n");
					}

					string postpath = reader.GetAttribute("postpath");
					if (postpath == string.Empty)
					{
						NetTrace.Write("[Dcl.EventLog] EventLookup.FindPath() 'postpath' attribute empty\n");
					}

					sFilename = CreatePath(prepath, postpath, ref sFullPath, language);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "ExtractPath", e);
			}

			return sFilename;
		}

		/// <summary>
		/// This method split the pre path and the post path, by inserting the correct language.
		/// </summary>
		/// <param name="prepath"></param>
		/// <param name="postpath"></param>
		/// <param name="fullpath"></param>
		/// <returns></returns>
		private static string CreatePath(string prepath, string postpath, ref string fullpath, string language)
		{
			string filename = string.Empty;

			try
			{
				//this is where we get the pc sdk. and the controller. path
				fullpath = prepath + language + postpath;
				
				if (postpath != null && postpath.Length > 0)
				{
					//finds the filename
					int index = postpath.LastIndexOf('/');
					// Without a slash LastIndexOf gives -1 and the whole postpath is the file
					// name; a trailing slash gives an empty name.
					if (index < postpath.Length)
					{
						filename = postpath.Remove(0, index+1);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "CreatePath", e);
			}

			return filename;
		}

		/// <summary>
		/// Struct containing title file's attributes
		/// </summary>
		private struct DescrFile
		{
			public string Path;
			public string Domain;
			public int Min;
			public int Max;
			public bool Priority;
		}

		/// <summary>
		/// Manages the project file description linked-list.
		/// </summary>
		/// <param name="FilePath">
		/// </param>
		/// <param name="Domain">
		/// </param>
		/// <param name="Id">
		/// </param>
		/// <param name="Max">
		/// </param>
		/// <param name="Min">
		/// </param>
		private static void AddToDescrList(string FilePath, string Domain, int Id, int Max, int Min)
		{
			try
			{
				//searches for a cell that has priority false
				int indexOfSoonestCell = 0;
				
				// Takes the first slot whose Priority is false, clearing Priority on the slots
				// before it; if none is false, slot 0 is used. With two slots, successive adds
				// fill 0, 1, 0, 0, 1, 0 and so on. Id is not stored; GetMessage matches on
				// Min..Max.
				for (int i=0; i<_descrFiles.Length; i++)
				{
					if (_descrFiles[i].Priority == false)
					{
						indexOfSoonestCell = i;
						break;
					}
					else
					{
						//the cells that are already true, are set to false
						_descrFiles[i].Priority = false;
					}
				}
            
				//inserts the values in the cells
				_descrFiles[indexOfSoonestCell].Path = FilePath;
				_descrFiles[indexOfSoonestCell].Domain = Domain;
				_descrFiles[indexOfSoonestCell].Max = Max;
				_descrFiles[indexOfSoonestCell].Min = Min;
				_descrFiles[indexOfSoonestCell].Priority = true;								
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "AddToDescrList", e);
			}
		}
		#endregion
		#region EventLog Domains

		/// <summary>
		/// This method reads an xml file containg the currently enabled event log domains. Only these domains are accesible.
		/// </summary>
		/// <returns></returns>
		public static System.Collections.Hashtable GetEnabledDomains()
		{
			System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
			try
			{

                // Needs Init first, which creates _domainFiles and sets the registry path. Each
                // call appends the domain files again; duplicate domain numbers are dropped in
                // GetDomains.
                using (FileSystem fs = new FileSystem())
                {
					GetFiles(fs, "domains", _domainFiles);
                }

				hashTable = GetDomains(_domainFiles);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "GetEnabledDomains", e);
			}

			return hashTable;
		}

		/// <summary>
		/// Retrieves the domain tag under _sLocalRegPath and adds it to hashtable and returns it.
		/// </summary>
		/// <returns>
		/// </returns>
		private static System.Collections.Hashtable GetDomains(EventLogFiles files)
		{
			XmlTextReader r = null;
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();

			try
			{
				for (int i=0; i<files.Count; i++)
				{
					r = new XmlTextReader(new StreamReader((string)files[i]));
					r.XmlResolver = null;
					while (r.Read())
					{
						// Find domain tag
						if (r.NodeType == XmlNodeType.Element && r.Name == "domain")
						{
							// Read the integer value of domain
							// Return the text associated with element
							string sDomainNo = r.GetAttribute("domain_no");
							// An empty domain_no ends the scan of all files through the outer
							// catch; errors in the try below only skip that one domain.
							if (sDomainNo == string.Empty)
							{
								NetTrace.Write("[Dcl.EventLog] EventLookup.GetDomains() domain_no attribute empty for the current domain-tag.\n");
								throw new GeneralException(String.Format("GetDomains in EventLookup.cs. reader.GetAttribute returned empty string."), "GetDomains", "Dcl.Eventlog/EventLookup.cs");
							}

							try
							{
								string domainName = string.Empty;
						
								// The domain name is the element's text; an element without text
								// gives an empty name.
								if (r.Read() && r.NodeType == XmlNodeType.Text)
									domainName = r.Value;								
								
								int domainNo = Convert.ToInt32(sDomainNo);
						
								EventLog.EventLogDomain domain = new EventLog.EventLogDomain((EventLog.DomainType)domainNo, domainName);
								
								// The first file that defines a domain number wins; later
								// definitions are ignored.
								if (!hashtable.Contains(domainNo))
								{
									hashtable.Add(domainNo, domain);
								}
							}
							catch (Exception e)
							{
								ExceptionHelp.HandleException("EventLookup.cs", "GetDomains", e);
							}
						}
					}

					if (r != null)
					{
						r.Close();
						r = null;
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("EventLookup.cs", "GetDomains", e);
			}
			finally
			{
				if (r != null)
					r.Close();
			}
			return hashtable;
		}

		#endregion


		/// <summary>
		/// Structure containing description and correction
		/// </summary>
		internal class Message : FPBase
		{
			#region Members

			/// <summary>
			/// Description of event log's problem.
			/// </summary>
			private string _description = string.Empty;

			/// <summary>
			/// What the user should do.
			/// </summary>
			private string _actions = string.Empty;

			/// <summary>
			/// Cause of the problem.
			/// </summary>
			private string _causes = string.Empty;

			/// <summary>
			/// Consequences of the problem
			/// </summary>
			private string _consequences = string.Empty;

			#endregion

			#region Constructor

			/// <summary>
			/// Message constructor.
			/// </summary>
			/// <param name="description">
			/// Describe event log problem.
			/// </param>
			/// <param name="actions">
			/// What the user should do.
			/// </param>
			public Message (string description, string actions)
			{
				_description = description;
				_actions = actions;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets and Sets Correction.
			/// </summary>
			public string Actions  
			{
				get
				{
					return _actions;
				}

				set
				{
					_actions = value;
				}
			}

			/// <summary>
			/// Gets and Sets Description.
			/// </summary>
			public string Description  
			{
				get
				{
					return _description;
				}

				set
				{
					_description = value;
				}
			}

			/// <summary>
			/// Cause of the problem.
			/// </summary>
			public string Causes  
			{
				get
				{
					return _causes;
				}
				set
				{
					_causes = value;
				}
			}

			/// <summary>
			/// Consequences of the problem.
			/// </summary>
			public string Consequences  
			{
				get
				{
					return _consequences;
				}
				set
				{
					_consequences = value;
				}
			}

			#endregion

			/// <summary>
			/// Returns a string representation of the Message instance
			/// </summary>
			/// <returns>
			/// A string representation of the Message instance
			/// </returns>
			public override string ToString()
			{
				return String.Format("Description: {0}\nCauses: {1}\nConsequences: {2}\nActions: {3}",
					this.Description,
					this.Causes,
					this.Consequences,
					this.Actions);
			}
		}
	}
}
