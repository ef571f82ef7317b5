namespace SelveNia.Services.Utility
{
    public interface IPluginSettingsManager
    {
        /// <summary>
        /// True if available updates should be installed automatically
        /// </summary>
        bool? DoUpdates { get; set; }


        void Save();
    }
}
