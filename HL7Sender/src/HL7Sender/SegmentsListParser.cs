/*
 * Loads segment names from a text file and answers exact, case-sensitive membership tests against
 * them; MessageEditor uses this to tell segment elements apart from groups and composite fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HL7Sender
{
    public class SegmentsListParser
    {
        private string _pathToRules;
        private List<string> _segList;

        public SegmentsListParser()
        { }

        /// <summary>
        /// The list is only created by ReadSegments, so if the file does not exist IsSegmentInList
        /// has no list to search.
        /// </summary>
        public SegmentsListParser(string PathToRules)
        {
            _pathToRules = PathToRules;

            if (File.Exists(_pathToRules))
            {
                ReadSegments();
            }
        }

        public bool IsSegmentInList(string SegName)
        {
            foreach (string SegInList in _segList)
            {
                if (SegInList == SegName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the rules file again, so segments appended to it are known.
        /// </summary>
        public void Reload()
        {
            ReadSegments();
        }

        private void ReadSegments()
        {
            StreamReader sr = null;
            _segList = new List<string>();
            int s = 0;

            // Read errors are swallowed, and the list keeps whatever lines were added before the
            // failure.
            try
            {
                sr = new StreamReader(_pathToRules);
                string line = sr.ReadLine();

                while (line != null)
                {
                    if (line.Trim() == "")
                    {
                        line = sr.ReadLine();
                        continue;
                    }

                    // Lines whose first character is a digit are left out; others are trimmed and
                    // added, so " 1" with a leading space is kept as "1".
                    if (!Int32.TryParse(line.Substring(0, 1), out s))
                    {
                        _segList.Add(line.Trim());
                    }

                    line = sr.ReadLine();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
    }
}
