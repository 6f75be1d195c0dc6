namespace BraleLia5
{
    /// <summary>
    /// Typed access to Resource1.resx (the tray icons).
    /// </summary>
    internal class Resource1
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("BraleLia5.Resource1", typeof(Resource1).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon logo_ok
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("logo_ok"); }
        }

        internal static System.Drawing.Icon logo_notok
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("logo_notok"); }
        }
    }
}
