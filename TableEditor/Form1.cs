/*
 * Lets the user pick text files, runs ESpotter named-entity recognition over them and saves the
 * found entities to one XML file. A button click reads each file, splits it into \w+ words and
 * fills per-document tables from character offset to word number and from word number to
 * lower-cased word, then hands the texts to a worker thread while the UI thread polls a done flag
 * and animates the progress bar. The returned entities are normalised in place, their offsets
 * turned into word numbers, and the result is written through ResultXml. Other methods read such
 * XML back, build windowed co-occurrence weights and compare weight tables.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Data.OleDb;
using ESpotterNER;
namespace TableEditor
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label label3;

        private Label label1;
        private ProgressBar progressBar1; 
        
        private SaveFileDialog saveFileDialog2;

        // variables

        private string[] listItems;

        private int[] entityIndex = new int[1];
        
        /// <summary>
        /// Indexed as [document][group][entity][field]: field 0 is the entity type, 1 its text, 2
        /// its position (a character offset from the recogniser, rewritten to a word number by
        /// offsetToWord); entries read from XML also carry field 3.
        /// </summary>
        private string[][][][] entityFoundwithPosition;
        /// <summary>
        /// Document index to a Hashtable from the character offset where a \w+ word starts to that
        /// word's number; built in button1_Click and read by offsetToWord.
        /// </summary>
        private Hashtable offsetToWordPageHT;
        
        /// <summary>
        /// One row per chosen file: [0] and [1] both hold the file path, [2] the trimmed file text,
        /// [3] the number of words recorded for it.
        /// </summary>
        private string[][] webPages;
        private System.Data.DataTable dt;
        private string tableName = "mysql.springerpaper";
        /// <summary>
        /// Sum of the recorded word counts of all files in the current run, passed to the XML
        /// writer as a string.
        /// </summary>
        private long corpusSize;

        /// <summary>
        /// Lower-cased word or entity text to its weight table; constructHAL fills each table with
        /// neighbour arrays and a running "total weight is::" entry, so every word it meets must
        /// already have an entry here.
        /// </summary>
        private Hashtable wordHT;
        /// <summary>
        /// Document index to a Hashtable from word number to lower-cased word; offsetToWord and the
        /// XML reader overwrite entries with whole entity texts.
        /// </summary>
        private Hashtable wordIDToWordPageHT;
        /// <summary>
        /// Word to its count, stored as a string; rebuilt by each constructHAL call.
        /// </summary>
        private Hashtable wordFrequencyHT;

        /// <summary>
        /// Created on the first NER call and reused for later pages.
        /// </summary>
        private ESpotter annoClass;

        /// <summary>
        /// Entities kept by the last findUniqueEntity call.
        /// </summary>
        private ArrayList frequentEntityArray;

        private string[][][][] newEntityFoundwithPosition;
        /// <summary>
        /// Filled with document index to the same index in button1_Click and handed to ResultXml.
        /// </summary>
        private Hashtable newDocToOldDocHT;

		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Builds the controls; all work starts from the button click.
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is released here; the dialogs and controls are disposed
			// through the form's own control handling.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
            this.button1 = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(128, 64);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 24);
            this.button1.TabIndex = 12;
            this.button1.Text = "Run ESpotter!";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(56, 144);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(240, 24);
            this.linkLabel1.TabIndex = 16;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "http://research.example/people/sporter/ESpotter";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(48, 112);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(272, 24);
            this.label3.TabIndex = 17;
            this.label3.Text = "2005 © Sam Porter, Example Lab, UK ";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(56, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(288, 32);
            this.label1.TabIndex = 18;
            this.label1.Text = "By pressing this button, you will select one or multiple files to process and sav" +
                "e results to a single XML file";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(16, 64);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(336, 32);
            this.progressBar1.TabIndex = 19;
            this.progressBar1.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(376, 174);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.progressBar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "ESpotter v1.0";
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
        static void Main() 
		{
			Application.Run(new Form1());
		}

        /// <summary>
        /// Turns field 2 of every non-null entity from a character offset into a word number by
        /// stepping back from the offset until a recorded word start is found, so an entity
        /// starting inside or after a word takes that word's number. Example: words start at
        /// offsets 0 and 6 with numbers 0 and 1; an entity at offset 8 checks 8, 7, 6 and gets
        /// number 1. The entity text then replaces the word at that number in the document's word
        /// table and gets a wordHT entry, which constructHAL needs.
        /// </summary>
        private void offsetToWord(string[][][][] entityFoundwithPosition)
        {
            
            for (int i = 0; i < entityFoundwithPosition.Length; i++)
            {
                for (int j = 0; j < entityFoundwithPosition[i].Length; j++)
                {
                    for (int a = 0; a < entityFoundwithPosition[i][j].Length; a++)
                    {
                        if (entityFoundwithPosition[i][j][a] != null)
                        {
                            // Both tables come from button1_Click and exist only for documents
                            // that contained at least one word.
                            Hashtable offsetToWord = ((Hashtable)offsetToWordPageHT[i]);
                            Hashtable wordToIDHT = ((Hashtable)wordIDToWordPageHT[i]);

                            // A document without words has no offset table, so its entities keep
                            // their character offsets and touch no word table.
                            if (offsetToWord != null)
                            {
                                int word;
                                word = int.Parse(entityFoundwithPosition[i][j][a][2]);
                                while (!(offsetToWord.Contains(word)))
                                {
                                    word--;
                                }

                                entityFoundwithPosition[i][j][a][2] = offsetToWord[word].ToString();
                                
                                
                                // Only the entity's first word number is replaced; the later words
                                // of a multi-word entity stay in the table and constructHAL skips
                                // them by counting the spaces in this text.
                                wordToIDHT[offsetToWord[word]] = entityFoundwithPosition[i][j][a][1].ToLower().Trim();
                                
                                if (wordHT.Contains(entityFoundwithPosition[i][j][a][1].ToLower().Trim()))
                                {
                                    // do nothing
                                }
                                else
                                {
                                    // Every entity written into the word table above gets a
                                    // weight table, which constructHAL reads for each word.
                                    wordHT.Add(entityFoundwithPosition[i][j][a][1].ToLower().Trim(), new Hashtable());
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Counts words and builds sliding-window co-occurrence weights over every document's word
        /// table, then asks for a file and writes each frequent word with its frequent neighbours
        /// and their normalised weights. Each word at position k gives every word up to HALWindow
        /// positions after it the weight HALWindow minus (distance minus one), so the nearest
        /// neighbour gets HALWindow and the farthest gets 1. Each weight is added to both words'
        /// tables, once as a following and once as a preceding neighbour. Needs wordHT and
        /// wordIDToWordPageHT filled by button1_Click and offsetToWord.
        /// </summary>
        private void constructHAL(int HALWindow)
        {
            Hashtable stopHT = new Hashtable();
            StreamReader stopReader = new StreamReader("d:\\stops.txt");
            string stops = stopReader.ReadToEnd();
            stopReader.Close();
            string stopperString;
            // Lines are lower-cased and trimmed, which also drops a trailing carriage return;
            // empty lines and repeats are skipped because Hashtable.Add throws on a duplicate key.
            foreach (string stopWord in stops.Split('\n'))
            {
                stopperString =  stopWord.ToLower().Trim();
                if (stopperString != "" && !stopHT.Contains(stopperString))
                {
                    stopHT.Add(stopperString, 1);
                }
            }

            wordFrequencyHT = new Hashtable();
            Hashtable wordWindowFrequencyHT;
            for (int j = 0; j < webPages.Length; j++)
            {
                wordWindowFrequencyHT = (Hashtable)wordIDToWordPageHT[j];
                if (wordWindowFrequencyHT == null)
                    continue;
                // The loop bound is the table's entry count minus one, so the highest word number
                // is never taken as a starting word; a count of zero gives -1, which is raised to
                // 1.
                int termWindowFrequencyHT = wordWindowFrequencyHT.Count - 1;
                if (termWindowFrequencyHT < 0)
                    termWindowFrequencyHT = 1;
                for (int k = 0; k < termWindowFrequencyHT ; k++ )
                {
                    // Stop words are neither counted nor used as starting words, and further down
                    // they are never paired as neighbours.
                    if(!stopHT.Contains(wordWindowFrequencyHT[k].ToString().ToLower()))
                    {
                        if(!(wordFrequencyHT.Contains(wordWindowFrequencyHT[k].ToString().ToLower())))
                        {   
                            // Counts are kept as strings, so each increment parses the stored
                            // string and writes the new number back as a string.
                            wordFrequencyHT.Add(wordWindowFrequencyHT[k].ToString().ToLower(), "1");
                        }   
                        else
                        {
                            int getF = int.Parse(wordFrequencyHT[wordWindowFrequencyHT[k].ToString().ToLower()].ToString()) + 1;
                            wordFrequencyHT[wordWindowFrequencyHT[k].ToString().ToLower()] = getF.ToString();
                        }

                        // calculate number of spaces in key k
                        int spaces;
                        int otherWordIndex;
                        // Split on spaces counts the words of an entity text: "semantic web
                        // services" gives 3, so the neighbour search starts at k + 3 and skips the
                        // entity's own trailing words; if that start is already past the window
                        // the word gets no weights at all.
                        spaces = wordWindowFrequencyHT[k].ToString().Split(' ').Length;
                        otherWordIndex  = k + 1;
                        if(spaces > 1)
                        {
                            otherWordIndex = otherWordIndex + spaces - 1;
                            if(otherWordIndex >= k + HALWindow + 1)
                                continue;
                        }

                        //A HAL weight is calculated for each word within the window after it
                        while (otherWordIndex < k + HALWindow + 1)
                        {
                            // With HALWindow 5, a neighbour at k + 2 gets 5 - (2 - 1) = 4.
                            int weight = HALWindow - ((otherWordIndex - k) -1) ;

                            // A position past the document's last word is missing from the table,
                            // so windows near the end are simply shorter; a neighbour equal to the
                            // starting word is not paired with itself.
                            if (wordWindowFrequencyHT.Contains(otherWordIndex) && (!stopHT.Contains(wordWindowFrequencyHT[otherWordIndex].ToString().ToLower())) && wordWindowFrequencyHT[otherWordIndex].ToString().ToLower() != wordWindowFrequencyHT[k].ToString().ToLower())
                            {

                                // first part
                              
                                string targetWord = wordWindowFrequencyHT[k].ToString();
                                // Table values are already lower-cased, so they match wordHT's
                                // lower-cased keys.
                                Hashtable targetWordWeightHT = (Hashtable)wordHT[targetWord];

                                // The running total starts as the string "0" and is then stored as
                                // an int, so it is always read back through ToString and
                                // int.Parse.
                                if(!targetWordWeightHT.Contains("total weight is::"))
                                    targetWordWeightHT.Add("total weight is::","0");

                                int tmpw = int.Parse(targetWordWeightHT["total weight is::"].ToString());

                                tmpw = tmpw + weight;
                                targetWordWeightHT["total weight is::"] = tmpw;

                                if (!(targetWordWeightHT.Contains(wordWindowFrequencyHT[otherWordIndex].ToString())))
                                {
                                    // Neighbour arrays hold three string weights: [0] summed while
                                    // the neighbour follows this word, [1] summed while it
                                    // precedes it, [2] the sum of both; here the neighbour
                                    // follows, so slots 0 and 2 get the weight.
                                    string[] wordWeightArray = new string[3];
                                    wordWeightArray[0] = (weight).ToString();
                                    wordWeightArray[1] = 0.ToString();
                                    wordWeightArray[2] = (weight).ToString();
                                    targetWordWeightHT.Add(wordWindowFrequencyHT[otherWordIndex].ToString(), wordWeightArray);
                                }
                                else
                                {

                                    string[] wordWeightArray = (string[])targetWordWeightHT[wordWindowFrequencyHT[otherWordIndex].ToString()];
                                    int tmp = int.Parse(wordWeightArray[0].ToString());
                                    int newWeight = tmp + weight;
                                    wordWeightArray[0] = (newWeight).ToString();
                                   
                                    tmp = int.Parse(wordWeightArray[2].ToString());
                                    newWeight = tmp + weight;
                                    wordWeightArray[2] = (newWeight).ToString();
                                }

                                // second part

                                targetWord = wordWindowFrequencyHT[otherWordIndex].ToString();
                                // The mirror update gives the later word the earlier one as a
                                // preceding neighbour, so slot 1 and slot 2 grow and the totals of
                                // both words rise by the same weight.
                                targetWordWeightHT = (Hashtable)wordHT[targetWord];

                                if (!targetWordWeightHT.Contains("total weight is::"))
                                    targetWordWeightHT.Add("total weight is::", "0");

                                tmpw = int.Parse(targetWordWeightHT["total weight is::"].ToString());
                                tmpw = tmpw + weight;
                                targetWordWeightHT["total weight is::"] = tmpw;

                                if (!(targetWordWeightHT.Contains(wordWindowFrequencyHT[k].ToString())))
                                {
                                    string[] wordWeightArray = new string[3];
                                    wordWeightArray[0] = 0.ToString();
                                    wordWeightArray[1] = (weight).ToString();
                                    wordWeightArray[2] = (weight).ToString();
                                    targetWordWeightHT.Add(wordWindowFrequencyHT[k].ToString(), wordWeightArray);
                                }
                                else
                                {

                                    string[] wordWeightArray = (string[])targetWordWeightHT[wordWindowFrequencyHT[k].ToString()];
                                    int tmp = int.Parse(wordWeightArray[1].ToString());
                                    int newWeight = tmp + weight;
                                    wordWeightArray[1] = (newWeight).ToString();

                                    tmp = int.Parse(wordWeightArray[2].ToString());
                                    newWeight = tmp + weight;
                                    wordWeightArray[2] = (newWeight).ToString();
                                }

                                // When the neighbour is itself a multi-word entity its trailing
                                // words are jumped over; continue skips the increment, and the
                                // while test then ends the loop because the index is past the
                                // window. Example: a two-word entity at k + 1 moves the index to k
                                // + 2, and the increment below moves on to k + 3.
                                spaces = wordWindowFrequencyHT[otherWordIndex].ToString().Split(' ').Length;

                                if (spaces > 1)
                                {
                                    otherWordIndex = otherWordIndex + spaces - 1;
                                    if (otherWordIndex >= k + HALWindow + 1)
                                        continue;
                                }
                            }
                            otherWordIndex ++;
                        }
                    }
                }
            }
            
             
            // saveFileDialog1 keeps whatever filter and flags the last caller set; cancelling
            // skips the output but the computed tables stay in wordHT and wordFrequencyHT.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                StreamWriter fieldNameSW = new StreamWriter(saveFileDialog1.FileName);
                
                // Copies the frequency table into [word, count] rows so they can be sorted.
                string[][] tmpWordArray = new string[wordFrequencyHT.Count][];
                int tmpIndex = 0;
                foreach (DictionaryEntry o in wordFrequencyHT)
                {
                    tmpWordArray[tmpIndex] = new string[2];
                    tmpWordArray[tmpIndex][0] = o.Key.ToString();
                    tmpWordArray[tmpIndex][1] = o.Value.ToString();
                    tmpIndex++;
                }


                // sortByValue orders by the count in slot 1, largest first, so the most frequent
                // words are written first.
                Array.Sort(tmpWordArray, new sortByValue());

              
                tmpIndex = 0;
                for (; tmpIndex < tmpWordArray.Length; tmpIndex++)
                {


                    // Digits are removed before the length test, so "a1" counts as one character
                    // and is dropped; only words with more than 19 occurrences are written.
                    if (Regex.Replace(tmpWordArray[tmpIndex][0], "[0-9]+", "").Length > 1 && int.Parse(tmpWordArray[tmpIndex][1]) > 19)
                    {
                        
                        // Neighbours are kept only if they too occur more than 19 times, and the
                        // total is rebuilt from slot 2 of the kept neighbours alone.
                        Hashtable sortHT = (Hashtable)wordHT[tmpWordArray[tmpIndex][0]];
                        Hashtable newSortHT = new Hashtable();
                        int freqC = 0;
                        foreach (DictionaryEntry r in sortHT)
                        {
                            if (wordFrequencyHT.Contains(r.Key))
                            {
                                int ff = int.Parse(wordFrequencyHT[r.Key].ToString());

                                if (ff > 19)
                                {
                                    newSortHT.Add(r.Key, r.Value);
                                    freqC += int.Parse(((string[])r.Value)[2]);
                                }
                            }
                        }

                        newSortHT.Add("total weight is::", freqC);
                        sortHT = newSortHT;



                        // The total entry is always present, so a count above 1 means at least one
                        // neighbour survived; the row array leaves out that total entry.
                        if (sortHT.Count > 1)
                        {
                            string[][] wordArray = new string[sortHT.Count - 1][];
                            int sortIndex = 0;
                            float totalWeight = float.Parse(sortHT["total weight is::"].ToString());
                            foreach (DictionaryEntry o in sortHT)
                            {
                                if (o.Key.ToString() != "total weight is::")
                                {
                                    wordArray[sortIndex] = new string[2];
                                    wordArray[sortIndex][0] = o.Key.ToString();
                                    // Each neighbour's share of the total: slot 2 = 6 with a total
                                    // of 24 gives 0.25.
                                    wordArray[sortIndex][1] = ((float.Parse(((string[])o.Value)[2].ToString()) / totalWeight)).ToString();
                                    sortIndex++;
                                }
                            }

                            Array.Sort(wordArray, new sortByValue());
                            string resultString = "";
                            for (int i = 0; i < wordArray.Length; i++)
                            {
                                if (Regex.Replace(wordArray[i][0], "[0-9]+", "").Length > 1)
                                {
                                    resultString = resultString + wordArray[i][0] + "; " + wordArray[i][1] + "; ";

                                }

                            }
                            // Drops the separator after the last neighbour so the line ends with a
                            // weight.
                            if (resultString.EndsWith("; "))
                            {
                                resultString = resultString.Substring(0, resultString.Length - 2);
                            }
                            // Each line reads: word; count; neighbour; share; neighbour; share ...
                            fieldNameSW.WriteLine(tmpWordArray[tmpIndex][0] + "; " + tmpWordArray[tmpIndex][1] + "; " + resultString);
                        }
                    }
                }

                fieldNameSW.Close();
            }
              
        }

        /// <summary>
        /// Runs the whole recognition flow: reads and tokenises the chosen files, rebuilds the
        /// shared tables, waits for the worker thread, normalises the entities and saves them as
        /// XML. Cancelling the file dialog leaves every field as it was.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            // select files

            //select files to spot
            openFileDialog1.Title = "Select one or multiple files (using Ctrl and Shift key) to be processed";
            // Several files can be picked; each becomes one row of webPages and one document index
            // in every table.
            openFileDialog1.Multiselect = true;
            
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                //annotate using threads

                webPages = new string[openFileDialog1.FileNames.Length][];
                corpusSize = 0;
                // \w+ matches runs of letters, digits and underscores; Match.Index is the
                // character offset in the trimmed text, the same text the worker annotates, and
                // offsetToWord looks entity offsets up against these keys.
                Regex rx = new Regex(@"\w+", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                // All per-run tables are recreated here so a second run does not mix documents
                // with the first.
                offsetToWordPageHT = new Hashtable();
                newDocToOldDocHT = new Hashtable();
                wordIDToWordPageHT = new Hashtable();
                wordHT = new Hashtable();

                for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
                {
                    webPages[i] = new string[4];
                    
                    webPages[i][0] = openFileDialog1.FileNames[i];
                    webPages[i][1] = openFileDialog1.FileNames[i];

                    StreamReader sr = new StreamReader(openFileDialog1.FileNames[i]);
                    webPages[i][2] = sr.ReadToEnd().Trim();
                    sr.Close();
                    string webPageContent = webPages[i][2];

                    int numberOfWord = 0;

                    // Every document maps to itself.
                    newDocToOldDocHT.Add(i, i);

                    // Documents with no word get no word or offset tables; later lookups return
                    // null and are skipped.
                    if (rx.IsMatch(webPageContent))
                    {
                        Hashtable offsetToWord = new Hashtable();
                        Hashtable wordArray = new Hashtable();
                        wordIDToWordPageHT.Add(i, wordArray); 
                        offsetToWordPageHT.Add(i, offsetToWord);

                        int wordID = 0;
                        foreach (Match m in rx.Matches(webPageContent))
                        {
                            if (!wordHT.Contains(m.Value.ToLower().Trim()))
                            {
                                wordHT.Add(m.Value.ToLower().Trim(), new Hashtable());
                            }

                            // Word numbers run 0, 1, 2 ... in text order and are the positions
                            // constructHAL slides its window over.
                            wordArray.Add(wordID, m.Value.ToLower().Trim());
                            offsetToWord.Add(m.Index, wordID);
                            
                            wordID++;
                            // At most 30001 words (numbers 0 to 30000) are recorded per document;
                            // entities beyond the last one are mapped back to it by offsetToWord's
                            // backward search.
                            if(wordID > 30000)
                                break;
                        }

                        numberOfWord = wordID;
                    }

                    // Capped documents add their capped count, so corpusSize counts recorded
                    // words, not all words.
                    corpusSize = corpusSize + numberOfWord;
                    webPages[i][3] = numberOfWord.ToString();
                }
                
                // process the files on a separate thread

                ThreadData td = new ThreadData();
                td.threadWebPages = webPages;
                // The worker creates its own ESpotter and writes its result into td.
                Thread newThread = new Thread(new ThreadStart(td.DoTheTask));
                newThread.Start();
                
                button1.Visible = false;
                progressBar1.Visible = true;

                string oldLabelContent = label1.Text;
                label1.Text = "ESpotter is processing your documents, thanks for your patience";

                // The UI thread waits here instead of returning to the message loop; Refresh
                // repaints the form, and the bar grows by 2 every 200 ms and wraps from 98 back to
                // 2, so it shows activity rather than real progress.
                while (!(td.done))
                {
                    this.Refresh();
                    Thread.Sleep(200);
                    if (progressBar1.Value < 98)
                    {
                        progressBar1.Value = progressBar1.Value + 2;
                    }
                    else
                        progressBar1.Value = 2;
                }

                button1.Visible = true;
                progressBar1.Visible = false;
                label1.Text = oldLabelContent;

                // DoTheTask assigns this array before setting done, so it is complete once the
                // loop above has exited.
                entityFoundwithPosition = td.threadEntityFoundwithPosition;


                // remove duplicates
                Remove_Duplicates(entityFoundwithPosition);
                // Names are normalised first, then offsets become word numbers; findUniqueEntity
                // and the XML writer both see the converted array.
                offsetToWord(entityFoundwithPosition);

                // A threshold of 1 keeps every accepted entity, since each occurs in at least one
                // document; findUniqueEntity also rewrites repeated mentions to their first
                // spelling in entityFoundwithPosition before it is saved.
                String[][][] entityArray = findUniqueEntity(1);


                string[][] alltmp = new string[entityArray.Length][];
                Hashtable[] entityWord = new Hashtable[entityArray.Length];
                // For each of the three groups, lists the entity texts and maps each text to its
                // place in the group; the texts are distinct within a group because
                // findUniqueEntity keyed them by lower-cased text.
                for(int alltmpIndex = 0; alltmpIndex < entityArray.Length; alltmpIndex ++)
                {
                    alltmp[alltmpIndex] = new string[entityArray[alltmpIndex].Length];
                    entityWord[alltmpIndex] = new Hashtable();
                    for(int entityArrayIndex = 0; entityArrayIndex < entityArray[alltmpIndex].Length; entityArrayIndex ++)
                    {
                         alltmp[alltmpIndex][entityArrayIndex] = entityArray[alltmpIndex][entityArrayIndex][1];
                         entityWord[alltmpIndex].Add(entityArray[alltmpIndex][entityArrayIndex][1], entityArrayIndex);
                    }
                 }

                MessageBox.Show("Named entities are recognized, press OK to save the results", "NER is done!");
                // The entities passed on are the normalised, word-numbered array held in
                // entityFoundwithPosition.
                Save_SpotResult(webPages, corpusSize.ToString());
            }
        }

        /// <summary>
        /// Annotates each page text in row order on the calling thread with the shared annoClass
        /// and returns one entity array per page, the same shape the worker thread produces.
        /// </summary>
        public string[][][][] Process(string[][] webPages)
        {
            ArrayList spotResult = new ArrayList();

            for (int i = 0; i < webPages.Length; i++)
            {
                string[][][] entityArray = NER(webPages[i][2]);
                spotResult.Add(entityArray);
            }

            string[][][][] result = new String[spotResult.Count][][][];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (string[][][])spotResult[i];
            }
            return result;
        }

        /// <summary>
        /// Builds one ESpotter from the resource database in the application's start folder on
        /// first use, annotates the page and then fetches its entity list with positions.
        /// </summary>
        protected string[][][] NER(string pageContent)
        {
            if (annoClass == null)
            {
                annoClass = new ESpotter(Application.StartupPath + "\\ESpotterResources.mdb");
            }
            annoClass.Annotator(pageContent,false);

            string[][][] tmpEntityFoundwithPosition = annoClass.getEntityListwithPosition();

            return tmpEntityFoundwithPosition;
           
        }

        /// <summary>
        /// Groups entity mentions by trimmed, lower-cased text, accepting only the types
        /// organization, person, name, research and degree, and rewrites every later mention to the
        /// trimmed spelling seen first. Entities found in at least threshold distinct documents are
        /// kept in frequentEntityArray. The result has three arrays, organizations, persons and
        /// names, and research, each row being [type, text, index in frequentEntityArray]; accepted
        /// degree entities are counted but placed in none of them.
        /// </summary>
        private String[][][] findUniqueEntity(int threshold)
        {
            Hashtable tmpDuplicates = new Hashtable();
            ArrayList uniqueEntityArraySource = new ArrayList();
            Hashtable uniqueEntityHashtable = new Hashtable();

            for (int i = 0; i < entityFoundwithPosition.Length; i++)
            {
                for (int j = 0; j < entityFoundwithPosition[i].Length; j++)
                {
                    for (int a = 0; a < entityFoundwithPosition[i][j].Length; a++)
                    {
                        bool found = false;
                        // uniqueEntity is a struct, but its occurrence list is a reference, so the
                        // copy taken from uniqueEntityHashtable adds occurrences to the same list
                        // the stored entity holds.
                        uniqueEntity tmpueHT = new uniqueEntity();

                        if (tmpDuplicates.Contains(entityFoundwithPosition[i][j][a][1].Trim().ToLower()))
                        {
                            tmpueHT = (uniqueEntity)uniqueEntityHashtable[entityFoundwithPosition[i][j][a][1].Trim().ToLower()];
                            // Example: "IBM" seen first and "ibm " later both end up as "IBM".
                            entityFoundwithPosition[i][j][a][1] = tmpDuplicates[entityFoundwithPosition[i][j][a][1].Trim().ToLower()].ToString();
                            found = true;
                        }

                        if (found == false)
                        {
                            string entityType = entityFoundwithPosition[i][j][a][0].ToLower();
                            // Reduces to: the type is organization, person, name, research or
                            // degree; "pn" is not among them, so the first test never changes the
                            // outcome. Mentions of other types are neither stored nor rewritten.
                            if (!((entityType == "pn") || (!((entityType == "organization") || (entityType == "person") || (entityType == "name") || (entityType == "research") || (entityType == "degree")))))
                            {
                                uniqueEntity tmpEntityHT = new uniqueEntity(entityFoundwithPosition[i][j][a][1], entityFoundwithPosition[i][j][a][0]);
                                tmpEntityHT.addOccurrence(i, j, a);
                                uniqueEntityArraySource.Add(tmpEntityHT);
                                tmpDuplicates.Add(entityFoundwithPosition[i][j][a][1].Trim().ToLower(), entityFoundwithPosition[i][j][a][1].Trim());
                                uniqueEntityHashtable.Add(entityFoundwithPosition[i][j][a][1].Trim().ToLower(), tmpEntityHT);
                            }
                        }
                        else
                        {
                            tmpueHT.addOccurrence(i, j, a);
                        }
                    }
                }
            }

            frequentEntityArray = new ArrayList();

            for (int i = 0; i < uniqueEntityArraySource.Count; i++)
            {
                // get unique entity document frequency
                Hashtable uniqueDocumentHT = new Hashtable();
                ArrayList uniqueEntityOccurrenceArray = ((uniqueEntity)uniqueEntityArraySource[i]).getOccurrenceList();
                for (int j = 0; j < uniqueEntityOccurrenceArray.Count; j++)
                {
                    // Slot 0 of an occurrence is the document index, so repeats within one
                    // document count once.
                    int uniqueDocumentIndex = ((int[])uniqueEntityOccurrenceArray[j])[0];
                    if (!uniqueDocumentHT.Contains(uniqueDocumentIndex))
                    {
                        uniqueDocumentHT.Add(uniqueDocumentIndex, 1);
                    }
                }

                if (uniqueDocumentHT.Count >= threshold)
                {
                    frequentEntityArray.Add(uniqueEntityArraySource[i]);
                }
            }

            ArrayList[] tmpArray = new ArrayList[3];
            for (int i = 0; i < tmpArray.Length; i++)
            {
                tmpArray[i] = new ArrayList();
            }

            for (int i = 0; i < frequentEntityArray.Count; i++)
            {
                string[] entityType = new string[3];
                entityType[0] = ((uniqueEntity)frequentEntityArray[i]).getentityType;
                entityType[1] = ((uniqueEntity)frequentEntityArray[i]).Content;
                // This is the position in frequentEntityArray, not within the returned group.
                entityType[2] = i.ToString();
                
                if (entityType[0].ToLower() == "organization")
                {
                    tmpArray[0].Add(entityType);
                }
                else if (entityType[0].ToLower() == "person" || entityType[0].ToLower() == "name")
                {
                    tmpArray[1].Add(entityType);
                }
                else if (entityType[0].ToLower() == "research")
                {
                    tmpArray[2].Add(entityType); 
                }
                 
            }

            String[][][] result = new String[3][][];
            for (int i = 0; i < tmpArray.Length; i++)
            {
                result[i] = new String[tmpArray[i].Count][];
                for (int j = 0; j < tmpArray[i].Count; j++)
                {
                    result[i][j] = (string[])tmpArray[i][j];
                }    
            }

            return result;
        }

        /// <summary>
        /// Cleans entity texts in place; it does not remove entries. Hyphens become spaces
        /// everywhere; for person entities three patterns strip initials and comma-separated parts.
        /// Any other entity, and any person matching none of the patterns, has a leading title
        /// removed or the text cut before suffixes such as "'s", and a few lower-case single names
        /// are replaced from a fixed table; a short list of generic words is left untouched.
        /// </summary>
        private void Remove_Duplicates(string[][][][] entityFoundwithPosition)
        {

             
            for (int i = 0; i < entityFoundwithPosition.Length; i++)
            {
                for (int j = 0; j < entityFoundwithPosition[i].Length; j++)
                {
                    if (entityFoundwithPosition[i][j].Length > 0)
                    {
                        // Examples: name0 turns "J.R., Tolkien" into "Tolkien"; name1 turns
                        // "Smith, J." into "Smith"; name2 turns "J. R. Smith" into "Smith", and
                        // being unanchored it also turns "Mary J. Smith" into "Smith".
                        Regex name0 = new Regex(@"(?<initial>.*[.].*,)(?<name>.*)");
                        Regex name1 = new Regex(@"(?<name>[^,]*)(?<initial>,.*[.].*)");
                        Regex name2 = new Regex(@"(?<initial>([A-Z][.] *)+)(?<name>.*)");
                        
                        for (int k = 0; k < entityFoundwithPosition[i][j].Length; k++)
                        {
                            string entity = entityFoundwithPosition[i][j][k][1];
                            // The stored text and the local copy both lose their hyphens, so the
                            // patterns and the title search below see spaces instead.
                            entityFoundwithPosition[i][j][k][1] = entity.Replace("-", " ");

                            entity = entity.Replace("-", " ");

                            if (entityFoundwithPosition[i][j][k][0].ToLower() == "person" && name0.IsMatch(entity))
                            {
                                Match m0 = name0.Match(entity);
                                entityFoundwithPosition[i][j][k][1] = m0.Groups["name"].ToString().Trim();
                            }
                            else if (entityFoundwithPosition[i][j][k][0].ToLower() == "person" && name1.IsMatch(entity))
                            {
                                Match m0 = name1.Match(entity);
                                entityFoundwithPosition[i][j][k][1] = m0.Groups["name"].ToString().Trim();
                            }
                            else if (entityFoundwithPosition[i][j][k][0].ToLower() == "person" && name2.IsMatch(entity))
                            {
                                Match m0 = name2.Match(entity);
                                entityFoundwithPosition[i][j][k][1] = m0.Groups["name"].ToString().Trim();
                            }
                            else
                            {
                                // The first listed string found anywhere in the lower-cased text
                                // wins, so list order decides. Example: "Prof. Jones" matches
                                // "prof. " at position 0 and becomes "Jones"; "Smith's java"
                                // matches "'s java" at position 5 and becomes "Smith".
                                String[] tmpString = new String[]{"dr ", "dr. ", "sir ", "professor ", "mr ", "mr. ", "prof. ", "mrs. ", "mrs ", "prof ", "'s ocml", "'s java", "'s", "professor. ", "prof "};
                                String[] emailName = new String[] { "alan", "bruno", "castell" };
                                String[] fullName = new String[] { "Alan Brooke", "Bruno Keller", "Paul Castell" };

                                // Texts equal to one of these words, ignoring case, are left
                                // exactly as they are.
                                if (!((entity.ToLower() == "alvoria") || (entity.ToLower() == "association") || (entity.ToLower() == "school") || (entity.ToLower() == "he") || (entity.ToLower() == "inc") || (entity.ToLower() == "conference") || (entity.ToLower() == "university")))
                                {
                                    //special case - email Returned as name
                                    int pos = -1;
                                    String posString = "";
                                    for (int a = 0; a < tmpString.Length; a++)
                                    {
                                        pos = entity.ToLower().IndexOf(tmpString[a]);
                                        if (pos != -1)
                                        {
                                            posString = tmpString[a];
                                            break;
                                        }
                                    }


                                    // An exact match of a lower-cased first name is replaced by
                                    // the full name at the same index.
                                    for (int a = 0; a < emailName.Length; a++)
                                    {
                                        if (entity.ToLower().Trim() == emailName[a])
                                        {
                                            entity = fullName[a];
                                            entityFoundwithPosition[i][j][k][1] = entity;
                                            break;
                                        }
                                    }

                                    // Position 0 means a leading title, which is removed; a later
                                    // position means a trailing part, and everything from it on is
                                    // removed.
                                    if (pos == 0)
                                    {
                                        entityFoundwithPosition[i][j][k][1] = entity.Substring(posString.Length).Trim();

                                    }

                                    else if (pos != -1)
                                    {
                                        entityFoundwithPosition[i][j][k][1] = entity.Substring(0, pos).Trim();
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Sets up the shared save dialog for XML with a default name and writes the documents, the
        /// converted entities, the corpus size and the document map through ResultXml; cancelling
        /// writes nothing.
        /// </summary>
        private void Save_SpotResult(string[][] webPages, string corpusSizeString)
        {
            saveFileDialog1.CheckFileExists = false;
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.Title = "Save ESpotter Results to an XML file";
            saveFileDialog1.Filter = "XML Files|*.xml";
            saveFileDialog1.FileName = "ESpotterOut.xml";   

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                ResultXml save = new ResultXml();
                save.WriteXml(saveFileDialog1.FileName, webPages, entityFoundwithPosition, corpusSizeString, newDocToOldDocHT);
                MessageBox.Show("Write named entity results to XML file, Done!");
            }
        }

        /// <summary>
        /// Writes the strings back to back with no separators. OverwritePrompt is turned off, so an
        /// existing file is replaced without asking, and because saveFileDialog1 is shared, these
        /// settings remain for later dialogs.
        /// </summary>
        private void Save_ClusterResult(string[] result)
        {           
            saveFileDialog1.CheckFileExists = false;
            saveFileDialog1.OverwritePrompt = false;

            saveFileDialog1.Filter = "TXT Files|*.txt";

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(saveFileDialog1.FileName);

                for (int i = 0; i < result.Length; i++)
                {
                    sw.Write(result[i]);
                }

                sw.Close();

                MessageBox.Show("Write cluster results to TXT file, Done!");
            }
        }

        /// <summary>
        /// Builds type to (entity text to list of [document index, position]) and counts mentions
        /// per text into the caller's entityFrequencyHT, which is changed in place. A group's type
        /// is taken from its first entity only, and empty groups are skipped. The same text under
        /// two types shares one frequency count.
        /// </summary>
        private Hashtable getEntityTypeHT(Hashtable entityFrequencyHT, String[][][][] newEntityFoundwithPosition)
        {
            Hashtable entityTypeHT = new Hashtable();
            for (int i = 0; i < newEntityFoundwithPosition.Length; i++)
            {
                for (int j = 0; j < newEntityFoundwithPosition[i].Length; j++)
                {
                    if (newEntityFoundwithPosition[i][j].Length > 0)
                    {
                        Hashtable entityHashtable;
                        if(!entityTypeHT.Contains(newEntityFoundwithPosition[i][j][0][0]))
                        {
                            entityHashtable = new Hashtable();
                            entityTypeHT.Add(newEntityFoundwithPosition[i][j][0][0], entityHashtable);
                        }
                        else
                        {
                            entityHashtable = (Hashtable)entityTypeHT[newEntityFoundwithPosition[i][j][0][0]];
                        }
                        
                        for(int k = 0; k < newEntityFoundwithPosition[i][j].Length; k++)
                        {
                            ArrayList entityArrayList;
                            if (!entityHashtable.Contains(newEntityFoundwithPosition[i][j][k][1]))
                            {
                                entityArrayList = new ArrayList();
                                entityHashtable.Add(newEntityFoundwithPosition[i][j][k][1], entityArrayList);
                            }
                            else
                            {
                                entityArrayList = (ArrayList)entityHashtable[newEntityFoundwithPosition[i][j][k][1]];
                            }
                            String[] indexArray = new String[2];
                            indexArray[0] = i.ToString();
                            indexArray[1] = newEntityFoundwithPosition[i][j][k][2];
                            entityArrayList.Add(indexArray);

                            // get frequency


                            if (!entityFrequencyHT.Contains(newEntityFoundwithPosition[i][j][k][1]))
                            {
                                entityFrequencyHT.Add(newEntityFoundwithPosition[i][j][k][1],1);
                            }
                            else
                            {
                                int value = int.Parse(entityFrequencyHT[newEntityFoundwithPosition[i][j][k][1]].ToString()) + 1;
                                entityFrequencyHT[newEntityFoundwithPosition[i][j][k][1]] = value;
                            }
                        }

                    }
                }
                
            }
            return entityTypeHT;

        }


        /// <summary>
        /// Maps every document index to a list of [entity text, position] over all its groups;
        /// documents without entities still get an empty list, so coOccurrence lookups by document
        /// index do not return null.
        /// </summary>
        private Hashtable getDocHT(String[][][][] newEntityFoundwithPosition)
        {
            Hashtable docHT = new Hashtable();

            for (int i = 0; i < newEntityFoundwithPosition.Length; i++)
            {
                // for each document
                ArrayList docArrayList = new ArrayList();
                docHT.Add(i, docArrayList);

                for (int j = 0; j < newEntityFoundwithPosition[i].Length; j++)
                {
                    for (int k = 0; k < newEntityFoundwithPosition[i][j].Length; k++)
                    {
                        String[] docEntityArray = new String[2];
                        docEntityArray[0] = newEntityFoundwithPosition[i][j][k][1];
                        docEntityArray[1] = newEntityFoundwithPosition[i][j][k][2];
                        docArrayList.Add(docEntityArray);                        
                    }
                }
            }

            return docHT;
        }

        /// <summary>
        /// Reads a user-chosen XML file back into the four-level entity array; returns null if the
        /// dialog is cancelled. Each child of the root is one document, counted in order, and its
        /// has-url children fill both URL maps. Each child element whose name contains "mentions-"
        /// becomes one group, and its children's first, second and third attributes give the text,
        /// the position and, for research when isResearchAlias is set, an alias. For the four main
        /// types the text is also written into that document's word table at the position and given
        /// a wordHT entry, the same preparation offsetToWord does.
        /// </summary>
        private String[][][][] getEntityFoundwithPositionFromXML(bool isResearchAlias, Hashtable getURLDocHT, Hashtable getDocURLHT)
        {
            String[][][][] result = null;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external resources such as DTDs referenced
                // by the file.
                doc.XmlResolver = null;
                doc.Load(openFileDialog1.FileName);
                
                result = new String[doc.DocumentElement.ChildNodes.Count][][][];

                int a = 0;

                foreach (XmlNode xn in doc.DocumentElement.ChildNodes)
                {
                    // Documents are matched to word tables purely by order, so the file must list
                    // them in the order of the current run; with no table the word updates are
                    // skipped.
                    Hashtable wordToIDHT = ((Hashtable)wordIDToWordPageHT[a]);

                    int tmpAdd = 0;
                    foreach (XmlNode xn2 in xn.ChildNodes)
                    {
                        if (xn2.Name.ToLower() == "has-url")
                        {
                            // getDocURLHT.Add throws if one document has two has-url children; in
                            // getURLDocHT a URL keeps the first document index that used it.
                            getDocURLHT.Add(a, xn2.InnerText);
                            if(!(getURLDocHT.Contains(xn2.InnerText)))
                            {
                                getURLDocHT.Add(xn2.InnerText,a);
                            }
                        }
                        else
                        {
                            if (xn2.Name.ToLower().IndexOf("mentions-") != -1)
                            {
                                tmpAdd++;
                            }
                        }
                    }
                    // The first pass only counts the groups so the array can be sized; the second
                    // pass fills it in the same order.
                    result[a] = new string[tmpAdd][][];

                    int tmpIndex = 0;
                    foreach (XmlNode xn2 in xn.ChildNodes)
                    {
                        if (xn2.Name.ToLower().IndexOf("mentions-") != -1)
                        {
                            result[a][tmpIndex] = new string[xn2.ChildNodes.Count][];

                            string entityType = "";
                            // Element names map to fixed type names; "mentions-person" becomes
                            // "People", and unknown names keep the element's own name.
                            switch (xn2.Name.ToLower())
                            {
                                case "mentions-location":
                                    entityType = "Location";
                                    break;

                                case "mentions-organization":
                                    entityType = "Organization";
                                    break;

                                case "mentions-person":
                                    entityType = "People";
                                    break;

                                case "mentions-research-area":
                                    entityType = "Research";
                                    break;

                                case "mentions-project":
                                    entityType = "Project";
                                    break;

                                default:
                                    entityType = xn2.Name;
                                    break;

                            }
                            int tmpIndex2 = 0;
                            foreach (XmlNode xn3 in xn2.ChildNodes)
                            {
                                result[a][tmpIndex][tmpIndex2] = new string[4];

                                result[a][tmpIndex][tmpIndex2][0] = entityType;
                                // Attributes are read by position, not by name, so their order in
                                // the file matters.
                                result[a][tmpIndex][tmpIndex2][1] = xn3.Attributes[0].Value;
                                result[a][tmpIndex][tmpIndex2][2] = xn3.Attributes[1].Value;
                                
                                
                                if ((isResearchAlias) && (entityType == "Research"))
                                {
                                    result[a][tmpIndex][tmpIndex2][3] = xn3.Attributes[2].Value;
                                }
                                else
                                {
                                    result[a][tmpIndex][tmpIndex2][3] = "";
                                }
                                

                                if (wordToIDHT != null)
                                {

                                    if (result[a][tmpIndex][tmpIndex2][0].ToLower() == "organization" || result[a][tmpIndex][tmpIndex2][0].ToLower() == "people" || result[a][tmpIndex][tmpIndex2][0].ToLower() == "research" || result[a][tmpIndex][tmpIndex2][0].ToLower() == "project")
                                    {
                                        // The position is parsed as a word number and overwrites
                                        // whatever word the table held there.
                                        wordToIDHT[int.Parse(result[a][tmpIndex][tmpIndex2][2])] = result[a][tmpIndex][tmpIndex2][1].ToLower().Trim();

                                        if (wordHT.Contains(result[a][tmpIndex][tmpIndex2][1].ToLower().Trim()))
                                        { }
                                        else
                                        {
                                            wordHT.Add(result[a][tmpIndex][tmpIndex2][1].ToLower().Trim(), new Hashtable());
                                        }
                                    }
                                }

                                tmpIndex2++;
                            }
                            tmpIndex++;
                        }
                    }

                    a++;
                                       

                }

               
            }
            return result;
        }

        /// <summary>
        /// Both save dialogs must be accepted, or nothing is computed. For every entity, each of
        /// its mentions is compared with every entity mention in the same document, and a neighbour
        /// counts once per mention pair whose positions differ by less than windowSize * 6.5 / 2;
        /// windowSize 10 allows differences up to 32. An entity counts itself at distance 0. Only
        /// the entity named "semantic web" (any case) is written: its name heads both files, then
        /// each co-occurring research entity goes to the first file and its count to the second, so
        /// the files pair up line by line.
        /// </summary>
        private void coOccurrence(Hashtable entityTypeHT, Hashtable docHT, int windowSize)
        {
            if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog2.ShowDialog() == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(saveFileDialog1.FileName);
                StreamWriter sw2 = new StreamWriter(saveFileDialog2.FileName);

                foreach (DictionaryEntry tmpType in entityTypeHT)
                {
                    //tmpType.Key, Organization
                    Hashtable tmpValue = (Hashtable)tmpType.Value;

                    foreach (DictionaryEntry tmpTypeValue in tmpValue)
                    {
                        //tmpTypeValue.Key, Portal Two
                        ArrayList tmpOccurrenceHT = (ArrayList)tmpTypeValue.Value;
                        Hashtable coocurrenceHT = new Hashtable();

                        for (int m = 0; m < tmpOccurrenceHT.Count; m++)
                        {
                            string[] entityOccurrenceArray = (string[])tmpOccurrenceHT[m];
                            string currentDoc = entityOccurrenceArray[0];
                            string currentOffeset = entityOccurrenceArray[1];

                            // docHT is keyed by int document index, so the string index stored in
                            // the occurrence is parsed back to match.
                            ArrayList cooccurDocArray = (ArrayList)docHT[int.Parse(currentDoc)];

                            for (int n = 0; n < cooccurDocArray.Count; n++)
                            {
                                string tmpValueDoc = ((string[])cooccurDocArray[n])[0];
                                string tmpValueDocW = ((string[])cooccurDocArray[n])[1];

                                int offsetDiff = int.Parse(currentOffeset) - int.Parse(tmpValueDocW);
                                if (offsetDiff < 0)
                                    offsetDiff = 0 - offsetDiff;


                                if (offsetDiff < (windowSize * 6.5) / 2)
                                {
                                    if (!coocurrenceHT.Contains(tmpValueDoc))
                                    {
                                        coocurrenceHT.Add(tmpValueDoc, 1);
                                    }
                                    else
                                    {
                                        coocurrenceHT[tmpValueDoc] = int.Parse(coocurrenceHT[tmpValueDoc].ToString()) + 1;
                                    }
                                }
                            }

                        }


                        if (tmpTypeValue.Key.ToString().ToLower() == "semantic web")
                        {

                            sw.WriteLine(tmpTypeValue.Key.ToString());
                            sw2.WriteLine(tmpTypeValue.Key.ToString());

                            // "Research" is the type name produced by
                            // getEntityFoundwithPositionFromXML, so the filter only finds entities
                            // loaded that way.
                            Hashtable researchWordHT = (Hashtable)entityTypeHT["Research"];

                            foreach (DictionaryEntry entry in coocurrenceHT)
                            {
                                if (researchWordHT.Contains(entry.Key))
                                {
                                    sw.WriteLine(entry.Key.ToString());
                                    sw2.WriteLine(entry.Value.ToString());
                                }

                            }
                        }
                    }
                }

                sw.Close();
                sw2.Close();
            }
        }

        /// <summary>
        /// Treats the two tables as sparse vectors: keys in both get the absolute difference, keys
        /// in only one keep their own value, then the root of the summed squares is returned.
        /// Example: {a:3, b:1} against {a:1, c:2} gives a=2, b=1, c=2 and a result of 3. Values are
        /// parsed as floats from their string form, and targetHT itself is not changed because the
        /// work is done on a copy.
        /// </summary>
        private double EuclideanDistance(Hashtable targetHT, Hashtable objectHT)
        {
            Hashtable targetHT_new = new Hashtable(targetHT);
            foreach (DictionaryEntry o in objectHT)
            {
                if (!(targetHT_new.Contains(o.Key)))
                {
                    targetHT_new.Add(o.Key, o.Value);
                }
                else
                {
                    float tmpvalue = float.Parse(targetHT_new[o.Key].ToString()) - float.Parse(o.Value.ToString());
                    if (tmpvalue < 0)
                        tmpvalue = 0 - tmpvalue;
                    targetHT_new[o.Key] = tmpvalue.ToString();
                }
            }

            double result= 0;
            foreach (DictionaryEntry o in targetHT_new)
            {
                float tmpf = float.Parse(o.Value.ToString());
                result = result + tmpf * tmpf;
            }


            result = Math.Sqrt(result);
            return result;
        }

        /// <summary>
        /// Returns the dot product over shared keys divided by the product of both vector lengths,
        /// i.e. the cosine of the angle: higher means more alike. Example: {a:1, b:1} against {a:1}
        /// gives 1 / (1.414 * 1) = 0.707. An empty or all-zero table makes the divisor zero, and
        /// double division then yields NaN or infinity instead of throwing.
        /// </summary>
        private double CosineDistance(Hashtable targetHT, Hashtable objectHT)
        {
            double value1 = 0;
            foreach (DictionaryEntry o in targetHT)
            {
                value1 = value1 + double.Parse(targetHT[o.Key].ToString()) * double.Parse(targetHT[o.Key].ToString());
            }
            value1 = Math.Sqrt(value1);
            double value2 = 0;
            foreach (DictionaryEntry o in objectHT)
            {
                value2 = value2 + double.Parse(objectHT[o.Key].ToString()) * double.Parse(objectHT[o.Key].ToString());
            }
            value2 = Math.Sqrt(value2);

            double valueMulti = 0;
            foreach (DictionaryEntry o in objectHT)
            {
                if (targetHT.Contains(o.Key))
                {
                    valueMulti = valueMulti + double.Parse(targetHT[o.Key].ToString()) * double.Parse(o.Value.ToString());
                }
            }

            double result = valueMulti / (value1 * value2);

            return result;
        }

      
        /// <summary>
        /// Read-only record of two names, their indices and an integer similarity, all set once by
        /// the constructor.
        /// </summary>
        private struct similarPair
        {
            private string i;
            private string j;
            private int iIndex;
            private int jIndex;
            private int similarity;
            public similarPair(string i, string j, int iIndex, int jIndex, int similarity)
            {
                this.i = i;
                this.j = j;
                this.iIndex = iIndex;
                this.jIndex = jIndex;
                this.similarity = similarity;
            }

            public string First
            {
                get
                {
                    return i;
                }
            }

            public string Second
            {
                get
                {
                    return j;
                }
            }
            
            public int getiIndex
            {
                get
                {
                    return iIndex;
                }
            }
            public int getjIndex
            {
                get
                {
                    return jIndex;
                }
            }
            public int getSimilarity
            {
                get
                {
                    return similarity;
                }
            }
        }

        /// <summary>
        /// Orders similarPair values by similarity, smallest first, by subtracting the two values.
        /// </summary>
        private class mySort : IComparer
        {
            public int Compare(Object x, Object y)
            {
                return ((similarPair)x).getSimilarity - ((similarPair)y).getSimilarity;
            }

        }

        /// <summary>
        /// Orders string rows by slot 1 parsed as a float, largest first; used for word counts and
        /// for weight shares.
        /// </summary>
        private class sortByValue : IComparer
        {
            public int Compare(Object x, Object y)
            {
                float tmp = float.Parse(((string[])y)[1]) - float.Parse(((string[])x)[1]);
                int returnInt = 0;
                if (tmp < 0)
                {
                    returnInt = -1;
                }
                else
                {
                    returnInt = 1;
                }

                return returnInt;
            }
        }
        
      

        /// <summary>
        /// Hand-off object between the UI thread and the worker: the UI sets threadWebPages before
        /// starting the thread, the worker fills threadEntityFoundwithPosition and then sets done,
        /// and the UI reads the result only after seeing done. The worker uses its own ESpotter,
        /// separate from the form's annoClass.
        /// </summary>
        private class ThreadData
        {
            public string[][] threadWebPages;
            public string[][][][] threadEntityFoundwithPosition;
            public bool done = false;

            ESpotter newESpotter;

            public void DoTheTask()
            {
                ArrayList spotResult = new ArrayList();

                for (int i = 0; i < threadWebPages.Length; i++)
                {
                    string[][][] entityArray = threadNER(threadWebPages[i][2]);
                    spotResult.Add(entityArray);
                }

                string[][][][] result = new String[spotResult.Count][][][];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = (string[][][])spotResult[i];
                }

                // The result is stored before done is set, so the waiting loop never sees done
                // with an unset array.
                threadEntityFoundwithPosition = result;
                done = true;
            }

            /// <summary>
            /// Creates the thread's ESpotter on first use from the same resource database NER uses,
            /// annotates the page and returns its entity list with positions.
            /// </summary>
            private string[][][] threadNER(string pageContent)
            {
                if (newESpotter == null)
                    newESpotter = new ESpotter(Application.StartupPath + "\\ESpotterResources.mdb");
                newESpotter.Annotator(pageContent, false);
                
                string[][][] tmpEntityFoundwithPosition = newESpotter.getEntityListwithPosition();

                return tmpEntityFoundwithPosition;
            }
        }

        /// <summary>
        /// Unique entity: its first-seen text and type plus a list of [document, group, index]
        /// occurrences. A default-constructed value has a null list; findUniqueEntity replaces such
        /// a value from its table before adding occurrences.
        /// </summary>
        private struct uniqueEntity
        {
            private string entity;
            private string entitytype;
            private ArrayList occurrenceList;
            public uniqueEntity(string entity, string entitytype)
            {
                this.entity = entity;
                this.entitytype = entitytype;
                occurrenceList = new ArrayList();
            }

            public void addOccurrence(int i, int j, int k)
            {
                // Each occurrence is stored as a new three-int array in the shared list.
                occurrenceList.Add(new int[] { i, j, k });
            }

            public ArrayList getOccurrenceList()
            {
                return occurrenceList;
            }

            public string Content
            {
                get
                {
                    return entity;
                }
            }
        
            public string getentityType
            {
                get
                {
                    return entitytype;
                }
            }


        }

        private void oleDbConnection1_InfoMessage(object sender, System.Data.OleDb.OleDbInfoMessageEventArgs e)
        {

        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // get the link
            string lk = linkLabel1.Text;
            // Passes the label's text as the argument to IExplore.exe, so the label text is the
            // address opened.
            System.Diagnostics.Process.Start("IExplore.exe", lk);
        }
	}
}
