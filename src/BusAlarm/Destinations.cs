/*
 * Keeps a list of named locations as lines of the form "NAME=LAT=LONG=ALT" in a text file in the
 * application's isolated storage. Destination writes itself in that form, and DestList splits
 * lines back into Destination objects. ReadInDestinationList loads every line into an RIDL_Return,
 * WriteToFile appends one entry, and RemoveDestination rewrites the whole file from a list the
 * caller supplies. Isolated-storage errors are caught and reported only through a flag or a bool
 * result.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;

namespace BusAlarm
{
    public class Destination
    {
        /// <summary>
        /// Every part is trimmed, so spaces around the '=' separators in a stored line are dropped
        /// when it is read back.
        /// </summary>
        public Destination(string N, string La, string Lo, string A) { Name = N.Trim(); Lat = La.Trim(); Long = Lo.Trim(); Alt = A.Trim(); }
        
        public override string ToString()
        {
            // Uses the same '=' separator that ParseDestEntry splits on, so an entry written here
            // reads back into the same four fields.
            return Name + "=" + Lat + "=" + Long + "=" + Alt;
        }

        public string name
        {
            get { return Name; }
        }

        // Member variables
        public string Name;
        public string Lat;
        public string Long;
        public string Alt;
    }

    public class RIDL_Return
    {
        public RIDL_Return() { Destinations = new List<Destination>(); fSuccessfullyInitialized = false; }

        public override string ToString()
        {
            // The first line is a header, not an entry.
            string Str = "Name=Latitude=Longitude=Altitude\n" ;
            foreach( Destination D in Destinations)
                Str += D.ToString() + "\n";
            return Str;
        }

        public List<Destination> Destinations;
        /// <summary>
        /// Is set to true once the store opens, even if reading the file itself failed.
        /// </summary>
        public bool fSuccessfullyInitialized;
    }

    public class DestList
    {
        public DestList()
        {
            DestFileName = "Destinations.txt";
        }

        public Destination ParseDestEntry(string Entry)
        {
            // Split a text string with format "NAME=LATITUDE=LONGITUDE=ALTITUDE"
            // Into a "Destination" object
            string[] Str = Entry.Split('=');
            // A line with fewer than three '=' signs throws IndexOutOfRangeException, and
            // ReadInDestinationList does not catch it. Any fields after the fourth are ignored.
            return new Destination(Str[0], Str[1], Str[2], Str[3]);
        }

        public RIDL_Return ReadInDestinationList()
        {
            RIDL_Return R = new RIDL_Return();
            try
            {
                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // An IsolatedStorageException while opening or reading the file is ignored
                    // here. The list stays empty or partly filled but is still marked as
                    // initialized.
                    try
                    {
                        using (StreamReader SR = new StreamReader(ISF.OpenFile(DestFileName, FileMode.Open, FileAccess.Read)))
                        {
                            string s;
                            while ((s = SR.ReadLine()) != null)
                            {
                                // s is a string with format "NAME=LATITUDE=LONGITUDE=ALTITUDE"
                                // Need to break up into constituents and generate destination object then store in RIDL
                                R.Destinations.Add(ParseDestEntry(s));
                            }
                            SR.Close();
                        }
                    }
                    catch (IsolatedStorageException)
                    {
                    }
                }
                R.fSuccessfullyInitialized = true;
            }
            catch (IsolatedStorageException)
            {
                R.fSuccessfullyInitialized = false;
            }

            return R;
        }

        public bool WriteToFile(Destination D)
        {
            bool success = false;
            try
            {
                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {

                        // Append creates the file if it is absent, so each call adds exactly one
                        // line to the end.
                        using(StreamWriter SW = new StreamWriter(ISF.OpenFile(DestFileName, FileMode.Append, FileAccess.Write)) )
                        {
                            SW.WriteLine(D.ToString());
                            SW.Flush();
                            SW.Close();
                        }
                        // Reached only if writing and disposing the stream did not throw.
                        success = true;
                    }
                    catch (IsolatedStorageException)
                    { }
                }
            }
            catch (IsolatedStorageException)
            { }

            return success;
        }

        /// <summary>
        /// The file is rebuilt from the caller's list, so that list must be in file order. For
        /// example, with three entries and IndexToRemove 1, entries 0 and 2 are written. An
        /// out-of-range index writes all of them. The list itself is not changed.
        /// </summary>
        public bool RemoveDestination(List<Destination> Destinations, int IndexToRemove)
        {
            bool success = false;
            try
            {
                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        // FileMode.Create truncates any existing file before the remaining entries
                        // are written.
                        using(StreamWriter SW = new StreamWriter(ISF.OpenFile(DestFileName, FileMode.Create, FileAccess.Write)) )
                        {
                            for(int i = 0; i < Destinations.Count; i++)
                                if( i != IndexToRemove )
                                    SW.WriteLine(Destinations[i].ToString());  
                            SW.Flush();
                            SW.Close();
                        }
                        success = true;
                    }
                    catch (IsolatedStorageException)
                    { }
                }
            }
            catch (IsolatedStorageException)
            { }

            return success;
        }

        // Member variables
        private string DestFileName;
    }
}
