/*
 * Project description saved with XmlSerializer: executable and folder paths, a pass value and a
 * list of files.
 */
using System;
using System.Xml.Serialization;
namespace LFStudio
{
    [Serializable()]
    public class cProject
    {
		internal cProject(){}

        /// <summary>
        /// Excluded from the XML, so it is neither saved nor restored with the project.
        /// </summary>
        [XmlIgnore]
        public string currentpath;

        public string path_to_exe;

        public string path_to_folder;

        public string pass;

		public System.Collections.ArrayList files= new System.Collections.ArrayList();

		public class EntityDesc
		{
			internal EntityDesc(){}
			internal EntityDesc(string p, bool c = false)
			{
				path=p;
				crypted=c;
			}

			public string path;

			public bool crypted;
		}
    }
}
