namespace IxvaZo.Core
{
    public enum DialogType
    {
        LOCATIONPERMISSION,
        DIALOG_FOUTMELDING,
        DIALOG_MAPSOORT,
        VERWIJDER_FISHBADGE_DIALOG_ID,
        CLEAR_FISHBADGES_KLEINEVISPAS_DIALOG_ID
    }

    /// <summary>
    /// The map types in the order of the map-type dialog.
    /// </summary>
    public enum MapType
    {
        Traffic = 0,
        Satellite = 1
    }
}
