/*
 * Loads a set of configuration tables from a Jet database through OLE DB and uses them to find
 * named entities in HTML pages. The constructor must run its steps in order: it loads the tables,
 * builds views over them, reads the entity types, and fills a lexicon hashtable. It then compiles
 * one combined regex with a named group per type, plus per-type arrays of "base" regexes.
 * Annotator splits a page into the text runs between tags and records each regex hit per type with
 * its offset in the page. It then moves hits of the PN type to other types through the lexicon and
 * then the base regexes; getEntityListwithPosition reads the lists that Annotator filled.
 * urlProcess separately matches a host name's dot-suffixes against the address table and inserts
 * the missing ones.
 */
namespace ESpotterNER
{
	using System;
	using System.Collections;
	using System.Text;
	using System.Data;
	using System.Data.OleDb;
	using System.Text.RegularExpressions; 
	
	
	public class ESpotter
	{
        /// <summary>
        /// Opened and closed inside LoadDatabase; every adapter below is built on this one
        /// connection.
        /// </summary>
        private OleDbConnection cn;
        private System.Data.OleDb.OleDbDataAdapter daSchema;
        private System.Data.OleDb.OleDbCommandBuilder cbSchema;
        private System.Data.DataView dvSchema;
        /// <summary>
        /// Holds every loaded table under its own name; the rest of the class finds tables through
        /// ds.Tables[name].
        /// </summary>
        private System.Data.DataSet ds = new DataSet(); 
        private string schemaTableName = "TableSchema";

        /// <summary>
        /// These arrays are indexed by the row order of the schema table, as read in LoadDatabase.
        /// </summary>
        private string [] tableName;
        private System.Data.OleDb.OleDbDataAdapter   [] daTable;
        private System.Data.OleDb.OleDbCommandBuilder[] cbTable;
        private string[] precisionTableName;
        private System.Data.OleDb.OleDbDataAdapter   [] daPrecisionTable;
        private System.Data.OleDb.OleDbCommandBuilder[] cbPrecisionTable;
        private System.Data.DataView[] dvTable;

        /// <summary>
        /// Set from the schema rows in LoadDatabase; when rows name different tables, the name from
        /// the last change is kept.
        /// </summary>
        private string typeTableName = "";
        private string urlTableName  = "";
        private string PNTableName = "";

        /// <summary>
        /// Its RowUpdated handler writes the new AddressNo back into each inserted row, and
        /// urlProcess relies on that value.
        /// </summary>
        private System.Data.OleDb.OleDbDataAdapter daURLTable;
        private System.Data.OleDb.OleDbCommandBuilder cbURLTable;
        private System.Data.DataView dvURLTable;

        private System.Data.OleDb.OleDbDataAdapter daTypeTable;
        private System.Data.OleDb.OleDbCommandBuilder cbTypeTable;
        private System.Data.DataView dvTypeTable;  

        private System.Data.OleDb.OleDbDataAdapter daPNTable;
        private System.Data.OleDb.OleDbCommandBuilder cbPNTable;
        private System.Data.DataView dvPNTable;  

        private System.Text.RegularExpressions.Regex regSegment;
        /// <summary>
        /// regPN[i][j] is chunk j of type i's CapPN expression; a slot stays null when there is no
        /// text for it.
        /// </summary>
        private System.Text.RegularExpressions.Regex [][] regPN;

        private string regString;
        private string [][] regStrPN;
        /// <summary>
        /// Maps a lowercased, trimmed lexicon term to the trimmed type name it belongs to.
        /// </summary>
        private Hashtable lexiconHT;


//for the html segment splitting
        private struct htmlSegment
        {
            /// <summary>
            /// Character offset of the run's first character within originalHtmlContent.
            /// </summary>
            private int SegIndex;
            private string SegContent;

            public htmlSegment(int index,string content)
            {
                SegContent = content;
                SegIndex = index;
            }

            public int index{
                get{
                    return SegIndex;
                }
                set{
                    SegIndex = value;
                }
            }

            public string content{
                get{
                    return SegContent;
                }
                set{
                    SegContent = value;
                }
            }
        }
        //store all the html segments without html tags and content within those tags.
        private htmlSegment [] htmlSegments;

        /// <summary>
        /// One recognised entity: its text, an alias (for CapPN hits, the other side of the base
        /// match), and its character offset in the page.
        /// </summary>
        private struct eachEntity{
            private string entityContent;
            private string entityAlias;
            private int    entityPosition;
            private string entityType;
            private int numOfWords;

            public eachEntity(string content, int position)
            {
                entityContent = content;
                entityAlias = "";
                entityPosition = position;
                // Every constructor except the int overload sets the word count to 1 and the type
                // and alias to "", so getEntityListwithPosition never reads a null alias.
                numOfWords = 1;
                entityType="";
            }

            public eachEntity(string content, string alias, int position)
            {
                entityContent = content;
                entityAlias   = alias;
                entityPosition = position;
                numOfWords = 1;
                entityType = "";
            }

            public eachEntity(string content, string alias, int position, string eType)
            {
                entityContent = content;
                entityAlias   = alias;
                entityPosition = position;
                numOfWords = 1;
                entityType = eType;
            }

            public eachEntity(string content, string alias, int position, int num)
            {
                entityContent = content;
                entityAlias   = alias;
                entityPosition = position;
                numOfWords = num;
                entityType = "";
            }

            public string content
            {
                get{
                    return entityContent;
                }
                set{
                    entityContent = value;
                }
            }

            public string alias
            {
                get{
                    return entityAlias;
                }
                set{
                    entityAlias = value;
                }
            }

            public string eType
            {
                get{
                    return entityType;
                }
                set{
                    entityType = value;
                }
            }

            public int position
            {
                get{
                    return entityPosition;
                }
                set{
                    entityPosition = value;
                }
            }

            public int numWords
            {
                get{
                    return numOfWords;
                }
                set{
                    numOfWords = value;
                }
            }
        }
        
        //entity type and entity mapping
        private string[] entityType;
        /// <summary>
        /// entityTypeMapping[i] is the mapping label of type i; several types may share one label,
        /// and entityTypeHT keeps the first index for each label.
        /// </summary>
        private string[] entityTypeMapping;
        private Hashtable entityTypeHT;

        //array list for entity type
        private ArrayList[] entityFound;
        /// <summary>
        /// Set only by Annotator; the offsets stored in entityFound count characters in this
        /// string.
        /// </summary>
        string originalHtmlContent;

        //colors for text highlight
        private string[] colorHighlight;
        /// <summary>
        /// Twenty colours handed out in order by initColorHighlight; the last nine repeat the first
        /// nine.
        /// </summary>
        private string[] colorHtml = {"#00FFFF","#BDB76B","#FFFF00","#EE82EE","#7CFC00", "#FFDAB9", "#FF7F50", "#1E90FF", "#BC8F8F","#99CC99", "#666666", "#00FFFF","#BDB76B","#FFFF00","#EE82EE","#7CFC00", "#FFDAB9", "#FF7F50", "#1E90FF", "#BC8F8F"};

        /// <summary>
        /// Pairs a colour name with its HTML code.
        /// </summary>
        private struct eachColor{
            private string colorname;
            private string htmlcode;
            public eachColor(string name, string html)
            {
                colorname = name;
                htmlcode = html;
            }
            public string color{
                get{
                    return colorname;
                }
                set{
                    colorname = value;
                }
            }
            public string htmlCode{
                get{
                    return htmlcode;
                }
                set{
                    htmlcode = value;
                }
            }

        }
        //specify if grouping original ENE
        private bool [] highlightEachType;
        /// <summary>
        /// Built over the same entity types as entityFound, one entry per type.
        /// </summary>
        private eachColor [] colorTable;
        /// <summary>
        /// colorTypeHT maps a type mapping to its HTML colour, and colorIndexHT maps it to the
        /// colour's index; initColorHighlight fills both together.
        /// </summary>
        private Hashtable colorTypeHT;
        private Hashtable colorIndexHT;


        // constructor, also load all the resources from the configuration database
        public ESpotter(string databaseName)
        {
            // The order matters: LoadDatabase sets the table names, organiseLexiconPattern builds
            // the views over them, LoadEntityType reads dvTypeTable, and the regex builders need
            // both entityType and dvSchema.
            LoadDatabase(databaseName);
            organiseLexiconPattern();
            LoadEntityType();
            constructHashTable();

            regString = this.composeRegString();
            regSegment = new Regex(regString,RegexOptions.Compiled);

            // composeRegStringPN returns one row per entity type, so regPN and regStrPN are both
            // entityType.Length long, the same as dvTypeTable.Count.
            regStrPN = this.composeRegStringPN();
            // LoadEntityType sizes entityType from the same view, so both counts match.
            regPN = new Regex[dvTypeTable.Count][];
            for (int i=0; i<regStrPN.Length; i++)
            {
                regPN[i] = new Regex[regStrPN[i].Length];
                for (int j=0; j < regStrPN[i].Length; j++)
                {
                    // composeRegStringPN leaves a slot null when its type has no CapPN text or the
                    // chunking ran out early.
                    if(regStrPN[i][j]!=null)
                        regPN[i][j] = new Regex(regStrPN[i][j],RegexOptions.Compiled);
                }
            }
        }


        /// <summary>
        /// Returns the address-table ids of the host's known suffixes, most specific first, with
        /// the root id last, inserting any unknown more specific suffixes under the nearest known
        /// one. Example with authority "a.b.c": eachAddr is ["a.b.c","b.c","c"]. If "b.c" is the
        /// first known one, x is 0, only "a.b.c" is inserted, and npath holds the ids of "b.c", "c"
        /// and root. The table must contain a row whose address is "root".
        /// </summary>
        private string[] urlProcess(string urlAddress)
        {
            Uri u = new Uri(urlAddress);
            string authority = u.Authority;
            char [] a = authority.ToCharArray();
            int dotCount = 0;
            int i;
            for (i=0; i<a.Length; i++)
            {
                if(a[i]=='.')  dotCount++;
            }

            // One entry for the whole authority plus one for each suffix after a dot, so
            // dotCount+1 slots.
            string [] eachAddr = new string[dotCount+1];
            eachAddr[0] = authority;

            int j = 1;
            int k;
            for (k=0; k<a.Length; k++)
            {
                if(a[k]=='.')  eachAddr[j++] = authority.Substring(k+1);
            }

            // Hashtable.Add throws if two rows share an address after trimming and lowercasing.
            // The dictionary is built before any insert, so ids created below never appear in it.
            Hashtable dictUrl=new Hashtable();
            foreach (DataRow dr in ds.Tables[urlTableName].Rows)
            {
                dictUrl.Add(dr["AddressVa"].ToString().Trim().ToLower(),dr["AddressNo"].ToString());
            }

            // x is the index of the last suffix to insert; it stays at the last index when nothing
            // matches, and becomes -1 when the whole authority is already known.
            int x=eachAddr.Length-1;
            string id="";
            int m;
            for (m=0;m<eachAddr.Length;m++)
            {
                if (dictUrl.Contains(eachAddr[m]))
                {
                    id=dictUrl[eachAddr[m]].ToString();
                    x=m-1;
                    break;
                }
            }

            //add a new address under root
            if (x==eachAddr.Length-1)
                id = dictUrl["root"].ToString();

            // Inserts from the shortest missing suffix toward the full authority, so each new
            // row's parent is the row inserted just before it.
            int n;
            for (n=x;n>=0;n--)
            {
                DataRow drtable = ds.Tables[urlTableName].NewRow();
                drtable["AddressVa"]=eachAddr[n].Trim().ToLower();
                drtable["ParentAddressNo"]=id;
                ds.Tables[urlTableName].Rows.Add(drtable);
                // Update fires URL_OnRowUpdate, which writes the generated identity into
                // AddressNo; the id read below depends on that.
                this.daURLTable.Update(ds,urlTableName);
                ds.AcceptChanges();
                id = drtable["AddressNo"].ToString();
            }
            
            // Holds the ids from index x+1 onward plus root. With x = -1 and "a.b.c" it has four
            // slots: a.b.c, b.c, c, root. With nothing known it holds only root.
            string [] npath = new string[eachAddr.Length - x];
            npath[npath.Length -1] = dictUrl["root"].ToString();
            int q=0;
            int d;
            for(d=x+1; d<eachAddr.Length; d++)
            {
                npath[q++] = dictUrl[(eachAddr[d].Trim().ToLower())].ToString();
            }
            return npath;
        }

        // recognise the entities of one page; getEntityListwithPosition then returns them
        public int Annotator(string htmlContent, bool highlight)
        {
            // Results are kept per call; each call replaces entityFound, so only the last page's
            // entities can be read back.
            originalHtmlContent = htmlContent;
            // One list per entity type, indexed like entityType.
            entityFound = new ArrayList[entityType.Length];
            int i;
            for (i=0; i<entityFound.Length; i++)
                entityFound[i] = new ArrayList();

            // the text between the tags, each piece with its offset in the page
            ArrayList segments = new ArrayList();
            int start = 0;
            // Anything from '<' to the next '>' counts as a tag. For "<b>Ann</b> x" the runs are
            // (3,"Ann") and (10," x").
            foreach (Match tag in Regex.Matches(originalHtmlContent, "<[^>]*>"))
            {
                // Adjacent tags leave no gap, so no empty run is stored.
                if (tag.Index > start)
                    segments.Add(new htmlSegment(start, originalHtmlContent.Substring(start, tag.Index-start)));
                start = tag.Index + tag.Length;
            }
            if (start < originalHtmlContent.Length)
                segments.Add(new htmlSegment(start, originalHtmlContent.Substring(start)));
            htmlSegments = (htmlSegment[])segments.ToArray(typeof(htmlSegment));

            // Segments are scanned in page order, so the hits in each list are in page order until
            // reclassification appends to them.
            for (i=0; i<htmlSegments.Length; i++)
                recogniseEntity(htmlSegments[i]);

            // the proper nouns are classified by the lexicon, then by the CapPN patterns
            int pn = Array.IndexOf(entityType, "PN");
            // The lexicon runs first, so a term it knows never reaches the regexes. Array.IndexOf
            // gives -1 when no type is named PN, so the type table needs a PN row.
            recogniseEntityHT(pn);
            recogniseEntityReg(pn);
            return 1;
        }

        private string recogniseEntity(htmlSegment Seg)
        {
            // The text is padded with one space on each side so the \b anchors can match at the
            // edges of the run.
            string s = " " + Seg.content + " ";
            int li = " ".Length;
            // Subtracting the padding maps a match index in s back to the page. For the run
            // (3,"Ann"), "Ann" sits at 1 in " Ann ", and 1 + 3 - 1 = 3.
            int oldIndex = Seg.index - li;

            if(this.regSegment.IsMatch(s))
            {
                MatchCollection matches = this.regSegment.Matches(s);
                foreach (Match m in matches)
                {
                    int f;
                    // A type with no patterns has no group of its name; the regex library then
                    // returns a failed group whose text is "", which this check skips along with
                    // groups made of blanks.
                    for(f=0; f< entityType.Length; f++)
                    {
                        if(m.Groups[entityType[f]].ToString().Trim() != ""){
                            entityFound[f].Add(new eachEntity(m.Groups[entityType[f]].ToString(),m.Groups[entityType[f]].Index+oldIndex));
                        }
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Moves each entity in list index whose text is a lexicon term to the list of the type the
        /// lexicon gives, keeping its position; entities not in the lexicon stay where they are.
        /// </summary>
        private int recogniseEntityHT(int index)
        {
            int j;
            // An entity moved to its own type goes to the end of this list; count stops the loop
            // before it is looked at again.
            int count = entityFound[index].Count;
            for (j=0; j< count; j++)
            {
                string result = ((eachEntity)this.entityFound[index][j]).content;
                // The match is case-insensitive only because both the lexicon keys and the
                // looked-up text are lowercased and trimmed.
                if(this.lexiconHT.Contains(result.ToLower().Trim()))
                {
                    int k;
                    for (k=0; k<entityType.Length; k++)
                    {
                        // Type names are trimmed when loaded; the lexicon value is also trimmed,
                        // so the two compare exactly.
                        if(entityType[k].Trim() == lexiconHT[result.ToLower().Trim()].ToString().Trim())
                        {
                            int position = ((eachEntity)entityFound[index][j]).position;
                            entityFound[k].Add(new eachEntity(result,position));
                            break;
                        }
                    }
                    // Removing shifts the next entity into slot j, so j is stepped back to read
                    // it.
                    this.entityFound[index].Remove(entityFound[index][j]);
                    j--;
                    count--;
                }
            }
            return 1;
        }

        /// <summary>
        /// Tries every type's base regexes in type order against the lowercased, space-padded text.
        /// The first regex that matches moves the entity to that type, and any later type is not
        /// tried.
        /// </summary>
        private int recogniseEntityReg(int index)
        {
            int j=0;
            // As in recogniseEntityHT, an entity moved to its own type is not looked at again.
            int count = entityFound[index].Count;
            for (j=0; j< count; j++)
            {
                bool flag = false;
                string result = ((eachEntity)this.entityFound[index][j]).content;
                int k,l;
                for(k=0; k<regPN.Length; k++)
                {
                    for(l=0; l<regPN[k].Length; l++)
                    {
                        // Padding with spaces lets the pattern's \b anchors match at the ends of
                        // the text; lowercasing matches the lowercased patterns from
                        // composeRegStringPN.
                        if(regPN[k][l]!=null && regPN[k][l].IsMatch(" "+result.ToLower()+" "))
                        {
                            Match re = regPN[k][l].Match(" "+result.ToLower()+" ");
                            int position = ((eachEntity)entityFound[index][j]).position;
                            // For the research type, the matched base becomes the content and the
                            // full text becomes the alias. For every other type the two are stored
                            // the other way round.
                            if(entityType[k].ToLower() == "research")
                                entityFound[k].Add(new eachEntity((re.Groups["base"]).ToString(),result,position));
                            else
                                entityFound[k].Add(new eachEntity(result,(re.Groups["base"]).ToString(),position));
                            this.entityFound[index].Remove(entityFound[index][j]);
                            j--;
                            count--;
                            flag=true;
                            break;
                        }
                    }
                    if(flag)
                    {
                        flag = false;
                        break;
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Gives each type mapping one colour, in the order of the first type under it that has a
        /// non-empty hit. Example: if types 0 and 2 both map to X and have hits, X gets colour
        /// index 0 and type 2 adds nothing.
        /// </summary>
        private int initColorHighlight()
        {
            int dicIndex = 0, colorHtmlIndex = 0;
            colorTypeHT = new Hashtable(20);
            colorIndexHT = new Hashtable(20);
            int j;
            for (j=0; j<this.entityFound.Length; j++)
            {
                int i;
                for(i=0; i<entityFound[j].Count; i++)
                {
                    if(((eachEntity)entityFound[j][i]).content!="")
                    {
                        // Types that share a mapping share its colour.
                        if(!colorTypeHT.Contains(entityTypeMapping[j]))
                        {
                            // Each new mapping takes the colour at the index colorIndexHT records
                            // for it; after 20 mappings the colours repeat.
                            colorTypeHT.Add(entityTypeMapping[j], colorHtml[colorHtmlIndex % colorHtml.Length]);
                            colorIndexHT.Add(entityTypeMapping[j], colorHtmlIndex);
                            colorHtmlIndex++;
                        }
                        // break stops after the first non-empty entity, because one is enough to
                        // colour the type.
                        dicIndex++;
                        break;
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Returns result[type][n] = {type name, content, position, alias}, in the same order as
        /// entityFound. It must be called after Annotator, because entityFound is only created
        /// there.
        /// </summary>
        public string[][][] getEntityListwithPosition()
        {
            string [][][] result = new string[entityType.Length][][];
            int k;
            for (k=0; k<result.Length; k++)
            {
                // A type with no hits gets an empty array, never null.
                result[k] = new string[entityFound[k].Count][];
                int l;
                for(l=0; l<result[k].Length; l++)
                {
                    result[k][l] = new string[4];
                }
            }

            int i;
            for (i=0; i<result.Length; i++)
            {
                if(result[i]!=null)
                {
                    int j;
                    for(j=0; j<result[i].Length; j++)
                    {
                        // The position is returned as its decimal string, a character offset into
                        // the last annotated page.
                        result[i][j][0] = entityType[i];
                        result[i][j][1] = ((eachEntity)entityFound[i][j]).content;
                        result[i][j][2] = ((eachEntity)entityFound[i][j]).position.ToString();
                        result[i][j][3] = ((eachEntity)entityFound[i][j]).alias.ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the views over the tables that LoadDatabase filled; dvSchema and dvTypeTable are
        /// read by every later constructor step.
        /// </summary>
        private int organiseLexiconPattern()
        {
            Hashtable HT = new Hashtable();
            int table_count = 0;
            dvSchema = new DataView(ds.Tables[schemaTableName]);
            dvURLTable = new DataView(ds.Tables[urlTableName]);
            dvPNTable = new DataView(ds.Tables[PNTableName]);
            dvTypeTable = new DataView(ds.Tables[typeTableName]);

            // dvTable has one view per schema row, in the same order as tableName.
            dvTable = new DataView [dvSchema.Count];

            foreach (DataRowView drv in dvSchema)
            {
                dvTable[table_count] = new DataView(ds.Tables[drv["TableVa"].ToString()]);
                Hashtable htHT = new Hashtable();

                // Lexicon tables are keyed by TermNo and pattern tables by PatternNo; any schema
                // type other than "Lexicon" is treated as a pattern table here.
                if(drv["TableTypeVa"].ToString()=="Lexicon")
                {
                    foreach (DataRowView drcap in dvTable[table_count])
                    {
                        if (!htHT.Contains(drcap["TermNo"]))
                        {
                            htHT.Add(drcap["TermNo"],1);
                        }
                    }
                }
                else
                {
                    foreach (DataRowView drro in dvTable[table_count])
                    {
                        if (!htHT.Contains(drro["PatternNo"]))
                        {
                            htHT.Add(drro["PatternNo"],1);
                        }
                    }
                }
                table_count ++;
            }

            return 1;
        }

        /// <summary>
        /// Fills lexiconHT from the lexicon tables. A term is taken only if its type exists in the
        /// type table and its CapPN flag reads "True".
        /// </summary>
        private int constructHashTable()
        {

            StringBuilder [] PNString = new StringBuilder[dvTypeTable.Count];
            Hashtable tableflag = new Hashtable ();

            // tableflag maps each type name to its row order; Hashtable.Add throws if the type
            // table repeats a name.
            int flag = 0;
            foreach (DataRowView drv in dvTypeTable)
            {
                tableflag.Add(drv["TypeVa"],flag);
                flag++;
            }

            lexiconHT = new Hashtable();
            
            int k=0;
            foreach (DataRowView drj in dvSchema)
            {
                if(drj["TableTypeVa"].ToString().Trim()!="Lexicon")
                {k++;continue;}
                       
                string nm=drj["TableVa"].ToString();
                foreach (DataRow drl in ds.Tables[nm].Rows)
                {
                    // On a repeated term, the first one met in schema-row and table-row order
                    // keeps its type. CapPN is compared by its string form, so a boolean column
                    // must print exactly "True".
                    if(tableflag.Contains(drl["TypeVa"].ToString().Trim()) && drl["CapPN"].ToString()=="True"&& !lexiconHT.Contains(drl["TermVa"].ToString().ToLower().Trim()))
                        lexiconHT.Add(drl["TermVa"].ToString().ToLower().Trim(),drl["TypeVa"].ToString().Trim());
                }

                k++;
            }
            return 1;
        }


        /// <summary>
        /// Builds the single regex used by recogniseEntity. Each type's non-CapPN patterns become
        /// (\bp\b) alternatives inside (?&lt;Type&gt;...), and the groups are joined with '|' in
        /// type-table order. With patterns p1 and p2 for A and q1 for B, it gives
        /// (?&lt;A&gt;(\bp1\b)|(\bp2\b))|(?&lt;B&gt;(\bq1\b)). Patterns are not lowercased and no
        /// case option is set, so they match case-sensitively.
        /// </summary>
        private string composeRegString()
        {
            // One builder per type, indexed like entityType.
            StringBuilder [] notCap = new StringBuilder[entityType.Length];
            Hashtable tableflag = new Hashtable ();
            string capRe = "\\b";
            
            int flag;
            for (flag=0; flag<entityType.Length; flag++)
            {
                notCap[flag] = new StringBuilder("",50);
                if(!tableflag.Contains(entityType[flag]))
                    tableflag.Add(entityType[flag], flag);
            }
                            
            int k=0;
            foreach (DataRowView drj in dvSchema)
            {
                if(drj["TableTypeVa"].ToString().Trim()!="Pattern"){k++;continue;}
                       
                if(ds.Tables[drj["TableVa"].ToString()].Rows!=null)
                {
                    foreach (DataRow drl in ds.Tables[drj["TableVa"].ToString()].Rows)
                    {
                        String state = drl["TypeVa"].ToString().Trim();
                        
                        // The CapPN "False" patterns go here; the "True" ones are used by
                        // composeRegStringPN.
                        if(drl["CapPN"].ToString()=="False" && tableflag.Contains(state))
                               notCap[Int32.Parse(tableflag[state].ToString())].Append("("+capRe+drl["PatternVa"].ToString().Trim()+capRe+")"+"|");
                    }
                }
                   
                k++;
            }

            foreach (DataRowView drpn in dvPNTable)
            {
                // Only the first PN/EU row is used. It is added after the type's other patterns,
                // with the same trailing '|', so the loop below wraps them all in the PN group.
                if(drpn["TypeVa"].ToString().Trim()=="PN" && drpn["LangVa"].ToString().Trim()=="EU")
                {
                    int t;
                    for(t=0; t<entityType.Length; t++)
                    {
                        if(entityType[t]=="PN")
                        {
                            notCap[t].Append("("+capRe+drpn["PatternVa"].ToString().Trim()+capRe+")"+"|");
                            break;
                        }
                    }
                    break;
                }
            }

            //strip the trailing '|' and wrap each type in a named group
            int r;
            // Only a type with at least one pattern ends with '|', so only those get a named
            // group; the others stay "" and are skipped below.
            for(r=0; r<notCap.Length; r++)
            {
                if(notCap[r].ToString().EndsWith("|"))
                {
                    notCap[r].Remove(notCap[r].Length-1,1);
                    notCap[r].Insert(0, "(?<"+entityType[r]+">");
                    notCap[r].Append(")");
                }
            }
            
            // Alternation tries groups left to right, so when two types could match at the same
            // position, the earlier type in the type table wins.
            StringBuilder largeReg = new StringBuilder("");
            int z;
            for(z=0; z<notCap.Length; z++)
            {
                if(notCap[z].ToString()!="")
                    largeReg.Append(notCap[z].ToString()+"|");
            }
            if (largeReg.ToString().EndsWith("|"))
                largeReg.Remove(largeReg.Length-1,1);

            return largeReg.ToString();
        }

        /// <summary>
        /// Builds, per type, the lowercased CapPN patterns as \b(?&lt;base&gt;p1|p2|...)\b
        /// expressions. Each type gets at least one slot, and long alternations are split into
        /// several expressions. Research rows are collected separately so their order can be set.
        /// </summary>
        private string [][] composeRegStringPN()
        {
            StringBuilder [] notCap = new StringBuilder[entityType.Length];
            Hashtable tableflag = new Hashtable ();
            String capRe = "\\b";

            int i;
            for (i=0; i<entityType.Length; i++)
            {
                notCap[i] = new StringBuilder("",50);
                // Add throws if the type table repeats a type name. It also needs a type named
                // "Research" whenever any pattern row has that type, since tableflag["Research"]
                // is read below.
                tableflag.Add(entityType[i], i);
            }
                            
            int k=0;
            foreach (DataRowView drj in dvSchema)
            {
                if(drj["TableTypeVa"].ToString().Trim()!="Pattern") {k++;continue;}
                       
                Hashtable pns = new Hashtable();
                foreach (DataRow drl in ds.Tables[drj["TableVa"].ToString()].Rows)
                {
                    String state = drl["TypeVa"].ToString().Trim();

                    // A Research pattern already in pns falls to the else branch and is appended
                    // only if its CapPN is True.
                    if(state=="Research" && !pns.Contains(drl["PatternVa"].ToString().ToLower().Trim())){
                        pns.Add(drl["PatternVa"].ToString().ToLower().Trim(),1);
                    }else{
                        if(drl["CapPN"].ToString()=="True" && tableflag.Contains(state))
                            notCap[Int32.Parse(tableflag[state].ToString())].Append(drl["PatternVa"].ToString().ToLower().Trim()+"|");
                    }
                }
                if(pns.Count>0)
                {
                    string [] dic = new string[pns.Count];
                    Hashtable pns2 = new Hashtable ();
                    int flag1 = 0;
                    foreach (DictionaryEntry de in pns)
                    {
                        dic[flag1++]=de.Key.ToString();
                    }
                    // Patterns that are part of no other pattern go first, and patterns contained
                    // in another go after. For "data mining" and "data", this gives "data
                    // mining|data", so the longer alternative is tried first. The ordering holds
                    // only within one pattern table.
                    foreach (DictionaryEntry de in pns)
                    {
                        bool match = false;
                        int j;
                        for (j=0; j<dic.Length; j++)
                        {
                            // The check is a plain substring test, so "art" inside "party" also
                            // counts as contained.
                            if(de.Key.ToString()!=dic[j] && dic[j].IndexOf(de.Key.ToString())!=-1)
                            {
                                match = true;
                                break;
                            }
                        }
                        if(!match)
                            notCap[Int32.Parse(tableflag["Research"].ToString())].Append(de.Key.ToString()+"|");
                        else
                            pns2.Add(de.Key,1);
                    }

                    foreach (DictionaryEntry de in pns2)
                    {
                        notCap[Int32.Parse(tableflag["Research"].ToString())].Append(de.Key.ToString()+"|");
                    }
                }
                   
                k++;
            }

            int r;
            for(r=0; r<notCap.Length; r++)
            {
                if(notCap[r].ToString().EndsWith("|"))
                {
                    notCap[r].Remove(notCap[r].Length-1,1);
                }
            }

            //split a large expression into smaller ones
            string [][] smallReg = new string[entityType.Length][];
            int t;
            for (t=0; t<smallReg.Length; t++)
            {
                //casue c#'s problems with length of expression
                int shortLineNum = notCap[t].ToString().Length/16900;
                // Slots are one more than the number of whole 16900-character blocks. At length
                // 40000 there are three slots: two cuts at the first '|' at or past 16900, then
                // the rest. At 16920 there are two slots, but the whole text fits in the first, so
                // the second stays null.
                if(shortLineNum > 0)
                {
                    // With shortLineNum+1 slots and cuts at around 16900 each, the text can run
                    // out before the last slot; a slot left over stays null.
                    smallReg[t] = new string[shortLineNum+1];
                    string stringToBeProcessed = notCap[t].ToString();
                    int v;
                    for(v=0; v<smallReg[t].Length; v++)
                    {
                        // Text up to 16950 characters is taken whole. A cut is made only past
                        // that, at a '|' boundary, so no pattern is split.
                        if(stringToBeProcessed.Length > 16950)
                        {
                            int indexLength = stringToBeProcessed.IndexOf("|",16900);
                            // Each chunk captures the match in a "base" group, which
                            // recogniseEntityReg reads.
                            smallReg[t][v] = capRe+"(?<base>"+stringToBeProcessed.Substring(0,indexLength)+")"+capRe;
                            // Skips the '|' at the cut, so the next chunk starts at a pattern.
                            stringToBeProcessed = stringToBeProcessed.Substring(indexLength+1);
                        }
                        else
                        {
                            if(stringToBeProcessed!="")
                                smallReg[t][v] = capRe+"(?<base>"+stringToBeProcessed+")"+capRe;
                            stringToBeProcessed = "";
                        }
                    }
                }
                else
                {
                    smallReg[t] = new string[1];
                    if(notCap[t].ToString()!="")
                        smallReg[t][0] = capRe+"(?<base>"+notCap[t].ToString()+")"+capRe;  
                }    
            }

            return smallReg;
        }

        //read back the identity generated for an inserted row
        private static void URL_OnRowUpdate(Object sender,OleDbRowUpdatedEventArgs e)
        {
            // Runs after each row the adapter sends; it reads the autonumber the database
            // generated for the row on the same connection and stores it in the key column.
            // AcceptChanges marks the row unchanged so the new key is not sent as a change.
            OleDbCommand cmdNewID = new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
            e.Row["AddressNo"] = cmdNewID.ExecuteScalar();
            e.Row.AcceptChanges();
        }

        private static void TermTable_OnRowUpdate(Object sender,OleDbRowUpdatedEventArgs e)
        {
            OleDbCommand cmdNewID = new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
            e.Row["TermNo"] = cmdNewID.ExecuteScalar();
            e.Row.AcceptChanges();
        }

        private static void PaTable_OnRowUpdate(Object sender,OleDbRowUpdatedEventArgs e)
        {
            OleDbCommand cmdNewID = new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
            e.Row["PatternNo"] = cmdNewID.ExecuteScalar();
            e.Row.AcceptChanges();
        }

        private static void Type_OnRowUpdate(Object sender,OleDbRowUpdatedEventArgs e)
        {
            OleDbCommand cmdNewID = new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
            e.Row["TypeNo"] = cmdNewID.ExecuteScalar();
            e.Row.AcceptChanges();
        }

        private static void Precision_OnRowUpdate(Object sender,OleDbRowUpdatedEventArgs e)
        {
            OleDbCommand cmdNewID = new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
            e.Row["PrecisionNo"] = cmdNewID.ExecuteScalar();
            e.Row.AcceptChanges();
        }

        /// <summary>
        /// Reads the schema table, then fills every table it lists into ds under its trimmed name.
        /// The schema columns give each entry's pattern or lexicon table, its precision table, and
        /// the address, type and PN tables.
        /// </summary>
        private int LoadDatabase(string dataFile)
        {
            // dataFile is the path of the Jet database file.
            cn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + dataFile);
            cn.Open();
            
            daSchema = new OleDbDataAdapter(new OleDbCommand("SELECT * FROM " + this.schemaTableName, cn));
            cbSchema = new OleDbCommandBuilder(daSchema);
            daSchema.Fill(ds, this.schemaTableName);

            int length = ds.Tables[this.schemaTableName].Rows.Count;
            tableName = new string[length];
            daTable = new OleDbDataAdapter[length];
            cbTable = new OleDbCommandBuilder[length];
            precisionTableName = new string[length];
            daPrecisionTable = new OleDbDataAdapter[length];
            cbPrecisionTable = new OleDbCommandBuilder[length];

            string urlname="", typename="";
            string pnname="";
            string strSQL="";
            int i=0;

            foreach (DataRow dr in ds.Tables[schemaTableName].Rows)
            {
                tableName[i] = dr["TableVa"].ToString().Trim();
                strSQL = "Select * From " + tableName[i];
                daTable[i] = new OleDbDataAdapter(strSQL, cn);
                // Lexicon tables get new keys in TermNo; all other tables get them in PatternNo.
                if (dr["TableTypeVa"].ToString() == "Lexicon")
                    daTable[i].RowUpdated +=new OleDbRowUpdatedEventHandler(TermTable_OnRowUpdate);
                else
                    daTable[i].RowUpdated +=new OleDbRowUpdatedEventHandler(PaTable_OnRowUpdate);
                cbTable[i] = new OleDbCommandBuilder(daTable[i]);
                daTable[i].Fill(ds, dr["TableVa"].ToString().Trim());

                // The precision adapter and command builder are created, but the table is not
                // filled here.
                precisionTableName[i] = dr["PrecisionTableVa"].ToString().Trim();
                strSQL = "Select * From " + precisionTableName[i];
                daPrecisionTable[i] = new OleDbDataAdapter(strSQL, cn);
                daPrecisionTable[i].RowUpdated +=new OleDbRowUpdatedEventHandler(Precision_OnRowUpdate);
                cbPrecisionTable[i] = new OleDbCommandBuilder(daPrecisionTable[i]);

                // The address, type and PN tables are loaded only when the name differs from the
                // previous row's, so a run of rows naming the same table loads it once.
                if(urlname != dr["AddressTableVa"].ToString().Trim())
                {
                    urlname = dr["AddressTableVa"].ToString().Trim();
                    this.urlTableName = urlname;
                    strSQL = "Select * From " + urlname;
                    this.daURLTable = new OleDbDataAdapter(strSQL, cn);
                    this.daURLTable.RowUpdated +=new OleDbRowUpdatedEventHandler(URL_OnRowUpdate);
                    this.cbURLTable = new OleDbCommandBuilder(this.daURLTable);
                    this.daURLTable.Fill(ds, urlname);
                }

                if(typename != dr["TypeTableVa"].ToString().Trim())
                {
                    typename = dr["TypeTableVa"].ToString().Trim();
                    this.typeTableName = typename;
                    strSQL = "Select * From " + typename;
                    this.daTypeTable = new OleDbDataAdapter(strSQL, cn);
                    this.daTypeTable.RowUpdated +=new OleDbRowUpdatedEventHandler(Type_OnRowUpdate);
                    this.cbTypeTable = new OleDbCommandBuilder(this.daTypeTable);
                    this.daTypeTable.Fill(ds, typename);
                }

                if(pnname != dr["PNTableVa"].ToString().Trim())
                {
                    pnname = dr["PNTableVa"].ToString().Trim();
                    this.PNTableName = pnname;
                    strSQL = "Select * From " + pnname;
                    this.daPNTable = new OleDbDataAdapter(strSQL, cn);
                    this.cbPNTable = new OleDbCommandBuilder(this.daPNTable);
                    this.daPNTable.Fill(ds, pnname);
                }

                i++;
            }
            // The data stays in ds after the connection closes; a later Update through an adapter
            // opens the connection for the call.
            cn.Close();
            return 1;
        }

        /// <summary>
        /// Reads entity types in dvTypeTable order; that order indexes entityFound, regPN and the
        /// lists returned by getEntityListwithPosition.
        /// </summary>
        private int LoadEntityType()
        {
            entityType = new string[dvTypeTable.Count];
            entityTypeMapping = new string[dvTypeTable.Count];
            entityTypeHT = new Hashtable();
            int i=0;
            foreach (DataRowView drj in dvTypeTable)
            {
                entityType[i] = drj["TypeVa"].ToString().Trim();
                entityTypeMapping[i] = drj["TypeMapping"].ToString().Trim();
                // The first type carrying a mapping keeps it in entityTypeHT, and later types with
                // the same mapping are not added.
                if(!entityTypeHT.Contains(entityTypeMapping[i]))
                    entityTypeHT.Add(entityTypeMapping[i],i);
                i++;
            }
            return 1;
        }
    }
}
