/*
 * Writes a set of processed documents and their entity mentions to an indented UTF-8 XML file.
 * WriteXml walks webPages in order and gives each page a Document element with its directory, URL
 * and size. It uses newDocToOldDocHT to find that page's entity groups in entities, and emits one
 * element per non-empty group with an instance child per entity. The writer is closed at the end
 * so buffered output reaches the file.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;

namespace TableEditor
{
	public class ResultXml
	{
		
		 

		public ResultXml()
		{
			
		}


		public void WriteXml(
			string xmlfilename, 
			string[][] webPages, 
			string[][][][] entities, 
			string corpusSizeString, 
			Hashtable newDocToOldDocHT
			)
		{
			// The false argument overwrites an existing file instead of appending to it.
			StreamWriter oStreamWriter = new StreamWriter(xmlfilename, false, Encoding.UTF8);
			XmlTextWriter textWriter = new XmlTextWriter(oStreamWriter);
			// Opens the document
			textWriter.Formatting = Formatting.Indented;
			textWriter.Indentation = 2;
			textWriter.QuoteChar = '"';
			// Passing true makes the XML declaration carry standalone="yes".
			textWriter.WriteStartDocument(true);
			// Write first element
			textWriter.WriteStartElement("ESpotter-Processed-Documents");
			
			textWriter.WriteAttributeString("corpusSize", corpusSizeString);

			// Each page is numbered by its index i, and the table maps i to its row in entities;
			// for example, if newDocToOldDocHT[2] is "5", Document id="2" takes its entities from
			// entities[5]. A missing key returns null, and ToString then throws a
			// NullReferenceException.
			for(int i=0; i<webPages.Length; i++)
			{
				// new docID = i
				int oldDocID = int.Parse(newDocToOldDocHT[i].ToString());

				textWriter.WriteStartElement("Document");

				textWriter.WriteAttributeString("id",i.ToString());
				// Each webPages row holds the URL at 0, the directory at 1 and the size at 3;
				// index 2 is not read here.
				textWriter.WriteElementString("has-directory", webPages[i][1]);
				textWriter.WriteElementString("has-url", webPages[i][0]);
				textWriter.WriteElementString("has-document-size", webPages[i][3]);

				if(entities[oldDocID] != null)
				{
					for(int j=0; j<entities[oldDocID].Length; j++)
					{
						// label is not null, should be write to file
						if(entities[oldDocID][j].Length > 0)
						{
							bool bRecognized = false;
							// The group's type comes from column 0 of its first entity and is
							// lowercased, so matching ignores case; "people", "person" and "name"
							// all map to mentions-person.
							string _current_entity_type = entities[oldDocID][j][0][0].ToLower();
							switch (_current_entity_type)
							{
								case "research":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-research-area");
									break;
								}
								case "people":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-person");
									break;
								}
								case "person":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-person");
									break;
								}
								case "name":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-person");
									break;
								}
								case "project":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-project");
									break;
								}
								case "organization":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-organization");
									break;
								}
								case "orgname":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-organization");
									break;
								}
								case "date":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-date");
									break;
								}
								case "location":
								{
									bRecognized = true;
									textWriter.WriteStartElement("mentions-location");
									break;
								}
								// Labels not listed above become the element name itself, in
								// lowercase.
								default:
								{
									bRecognized = true;
									textWriter.WriteStartElement(entities[oldDocID][j][0][0].ToLower());
									break;
								}
							}

							if(bRecognized)
							{
								// Each entity row holds its label, content, position and alias at
								// indices 0 to 3; the alias attribute is written only when it is
								// non-blank after trimming.
								for(int l=0; l<entities[oldDocID][j].Length; l++)
								{
									textWriter.WriteStartElement("instance");
									textWriter.WriteAttributeString("content",entities[oldDocID][j][l][1].Trim());
									textWriter.WriteAttributeString("pos",entities[oldDocID][j][l][2].Trim());
									if(entities[oldDocID][j][l][3].Trim() != "")
									{
										textWriter.WriteAttributeString("alias",entities[oldDocID][j][l][3].Trim());
									}
									textWriter.WriteEndElement();
								}
							
								// Closes the group element opened in the switch.
								textWriter.WriteEndElement();
							}
						} 
						
					}
				}
				
				textWriter.WriteEndElement();
			}
			textWriter.WriteEndElement();
			
			// Ends the document.
			textWriter.WriteEndDocument();

			// The XML writer is closed before the stream writer, which flushes its buffered output
			// to the file.
			textWriter.Close();
			oStreamWriter.Close();

			
		}
	}
}
