namespace LFStudio
{
    /// <summary>
    /// Data of a project explorer item: its project, its path and its entry in cProject.files.
    /// </summary>
    public class TagDesc
    {
        public int nproject;
        public string pathtofile;
        // An ArrayList for a project or folder, a cProject.EntityDesc for a file.
        public object ptofiles;

        public TagDesc(int nproject, string pathtofile, object ptofiles)
        {
            this.nproject = nproject;
            this.pathtofile = pathtofile;
            this.ptofiles = ptofiles;
        }
    }
}
