namespace WiFiAPService
{
    /// <summary>
    /// The settings that setup stores under HKLM\Software\GalnotiaDev\WiFiAPService and that the
    /// service reads. Util.ReadReg fills it and Util.UpdateReg writes it.
    /// </summary>
    public class RegConfig
    {
        public string InstallPath
        {
            get;
            set;
        }

        public string Ssid
        {
            get;
            set;
        }

        public string Key
        {
            get;
            set;
        }

        public bool Debug
        {
            get;
            set;
        }
    }
}
