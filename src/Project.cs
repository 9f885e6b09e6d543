namespace WNMPLight
{
    public class Project
    {
        public Project(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public bool PhpOn { get; set; }
        public bool WriteHosts { get; set; }
        public string Url
        {
            get { return "http://" + Name + ".localhost"; }
        }
        public string Folder
        {
            get { return Wnmp.WWWBASE + Name; }
        }
    }
}
