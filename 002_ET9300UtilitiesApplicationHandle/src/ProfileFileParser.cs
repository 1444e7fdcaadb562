namespace ET9300Utilities.ApplicationHandler
{
    public class ProfileFileParser : OdFileHandler
    {
        public static ObjectInfoCollection GetObjectDictionary(DataTable rawData)
        {
            // Only the first profile range found in the table is parsed; any further ranges are
            // ignored.
            var profileranges = new ProfileRangeCollection(rawData, true);
            if (profileranges == null || profileranges.Count == 0)
            {
                throw new ProfileNotFoundException("No Profile/Object dictionary defined");
            }
            // The count check above guarantees index 0 exists here.
            return GetObjectDictionary(profileranges[0]);
        }

        public static ObjectInfoCollection GetObjectDictionary(ProfileRange profilerange)
        {
            if (profilerange == null)
            {
                throw new System.ArgumentNullException("'profilerange' shall not be null");
            }

            // A range without a name is parsed silently, with no progress message.
            if (!string.IsNullOrEmpty(profilerange.Name))
            {
                OnNewMessage("Table parser | Parse the object dictionary '" + profilerange.Name + "'");
            }

            return new ObjectInfoCollection(profilerange);
        }

    }
}
