namespace Heroes.Common {
    public static class Cheats {
        #if PUBLIC_BUILD
		public const bool Enabled = false;
        #else

        public static bool Enabled { get; set; }

        #endif
    }
}
