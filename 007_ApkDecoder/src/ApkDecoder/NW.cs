namespace ApkDecoder
{
    /// <summary>
    /// One value of an entry under one configuration. All three parts are fixed at construction.
    /// </summary>
    public class NW
    {
        private JW config;
        private OW entry;
        private WW value;
        public NW(JW I, OW Z, WW AB)
        {
            config = I;
            entry = Z;
            value = AB;
        }
        public JW I()
        {
            return config;
        }
        public OW dr()
        {
            return entry;
        }
        public WW b_
        {
            get
            {
                return value;
            }
        }
    }
}
