//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx (neutral, English strings).
//------------------------------------------------------------------------------

namespace PritaLia.Properties
{
    using System.Globalization;
    using System.Resources;

    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PritaLia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string l_001
        {
            get { return ResourceManager.GetString("l_001", resourceCulture); }
        }

        public static string l_006
        {
            get { return ResourceManager.GetString("l_006", resourceCulture); }
        }

        public static string l_010
        {
            get { return ResourceManager.GetString("l_010", resourceCulture); }
        }

        public static string l_012
        {
            get { return ResourceManager.GetString("l_012", resourceCulture); }
        }

        public static string l_013
        {
            get { return ResourceManager.GetString("l_013", resourceCulture); }
        }

        public static string l_025
        {
            get { return ResourceManager.GetString("l_025", resourceCulture); }
        }

        public static string l_054
        {
            get { return ResourceManager.GetString("l_054", resourceCulture); }
        }

        public static string l_061
        {
            get { return ResourceManager.GetString("l_061", resourceCulture); }
        }

        public static string l_075
        {
            get { return ResourceManager.GetString("l_075", resourceCulture); }
        }

        public static string l_083
        {
            get { return ResourceManager.GetString("l_083", resourceCulture); }
        }

        public static string l_085
        {
            get { return ResourceManager.GetString("l_085", resourceCulture); }
        }

        public static string l_086
        {
            get { return ResourceManager.GetString("l_086", resourceCulture); }
        }

        public static string l_087
        {
            get { return ResourceManager.GetString("l_087", resourceCulture); }
        }

        public static string l_088
        {
            get { return ResourceManager.GetString("l_088", resourceCulture); }
        }

        public static string l_089
        {
            get { return ResourceManager.GetString("l_089", resourceCulture); }
        }

        public static string l_090
        {
            get { return ResourceManager.GetString("l_090", resourceCulture); }
        }

        public static string l_091
        {
            get { return ResourceManager.GetString("l_091", resourceCulture); }
        }

        public static string l_092
        {
            get { return ResourceManager.GetString("l_092", resourceCulture); }
        }

        public static string l_093
        {
            get { return ResourceManager.GetString("l_093", resourceCulture); }
        }

        public static string l_094
        {
            get { return ResourceManager.GetString("l_094", resourceCulture); }
        }

        public static string l_095
        {
            get { return ResourceManager.GetString("l_095", resourceCulture); }
        }

        public static string l_096
        {
            get { return ResourceManager.GetString("l_096", resourceCulture); }
        }

        public static string l_097
        {
            get { return ResourceManager.GetString("l_097", resourceCulture); }
        }

        public static string l_098
        {
            get { return ResourceManager.GetString("l_098", resourceCulture); }
        }

        public static string l_099
        {
            get { return ResourceManager.GetString("l_099", resourceCulture); }
        }

        public static string l_100
        {
            get { return ResourceManager.GetString("l_100", resourceCulture); }
        }

        public static string l_101
        {
            get { return ResourceManager.GetString("l_101", resourceCulture); }
        }

        public static string l_102
        {
            get { return ResourceManager.GetString("l_102", resourceCulture); }
        }

        public static string l_103
        {
            get { return ResourceManager.GetString("l_103", resourceCulture); }
        }

        public static string l_104
        {
            get { return ResourceManager.GetString("l_104", resourceCulture); }
        }

        public static string l_105
        {
            get { return ResourceManager.GetString("l_105", resourceCulture); }
        }

        public static string l_106
        {
            get { return ResourceManager.GetString("l_106", resourceCulture); }
        }

        public static string l_107
        {
            get { return ResourceManager.GetString("l_107", resourceCulture); }
        }

        public static string l_108
        {
            get { return ResourceManager.GetString("l_108", resourceCulture); }
        }

        public static string l_109
        {
            get { return ResourceManager.GetString("l_109", resourceCulture); }
        }

        public static string l_110
        {
            get { return ResourceManager.GetString("l_110", resourceCulture); }
        }

        public static string l_111
        {
            get { return ResourceManager.GetString("l_111", resourceCulture); }
        }

        public static string l_112
        {
            get { return ResourceManager.GetString("l_112", resourceCulture); }
        }

        public static string l_113
        {
            get { return ResourceManager.GetString("l_113", resourceCulture); }
        }

        public static string l_114
        {
            get { return ResourceManager.GetString("l_114", resourceCulture); }
        }

        public static string l_115
        {
            get { return ResourceManager.GetString("l_115", resourceCulture); }
        }

        public static string l_116
        {
            get { return ResourceManager.GetString("l_116", resourceCulture); }
        }

        public static string l_117
        {
            get { return ResourceManager.GetString("l_117", resourceCulture); }
        }

        public static string l_122
        {
            get { return ResourceManager.GetString("l_122", resourceCulture); }
        }

        public static string l_126
        {
            get { return ResourceManager.GetString("l_126", resourceCulture); }
        }

        public static string l_127
        {
            get { return ResourceManager.GetString("l_127", resourceCulture); }
        }

        public static string l_128
        {
            get { return ResourceManager.GetString("l_128", resourceCulture); }
        }

        public static string l_134
        {
            get { return ResourceManager.GetString("l_134", resourceCulture); }
        }

        public static string l_135
        {
            get { return ResourceManager.GetString("l_135", resourceCulture); }
        }

        public static string l_137
        {
            get { return ResourceManager.GetString("l_137", resourceCulture); }
        }

        public static string l_140
        {
            get { return ResourceManager.GetString("l_140", resourceCulture); }
        }

        public static string l_145
        {
            get { return ResourceManager.GetString("l_145", resourceCulture); }
        }

        public static string l_147
        {
            get { return ResourceManager.GetString("l_147", resourceCulture); }
        }

        public static string l_148
        {
            get { return ResourceManager.GetString("l_148", resourceCulture); }
        }

        public static string l_157
        {
            get { return ResourceManager.GetString("l_157", resourceCulture); }
        }

        public static string l_158
        {
            get { return ResourceManager.GetString("l_158", resourceCulture); }
        }

        public static string l_159
        {
            get { return ResourceManager.GetString("l_159", resourceCulture); }
        }

        public static string l_160
        {
            get { return ResourceManager.GetString("l_160", resourceCulture); }
        }

        public static string l_161
        {
            get { return ResourceManager.GetString("l_161", resourceCulture); }
        }

        public static string l_162
        {
            get { return ResourceManager.GetString("l_162", resourceCulture); }
        }

        public static string l_163
        {
            get { return ResourceManager.GetString("l_163", resourceCulture); }
        }

        public static string l_164
        {
            get { return ResourceManager.GetString("l_164", resourceCulture); }
        }

        public static string l_165
        {
            get { return ResourceManager.GetString("l_165", resourceCulture); }
        }
    }
}
