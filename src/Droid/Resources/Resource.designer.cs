namespace DorneVel.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 2130837655;
        }

        public partial class Raw
        {
            public const int instantnotif = 2131034112;
            public const int message = 2131034113;
            public const int notif = 2131034114;
            public const int petitfininter = 2131034115;
        }
    }
}
