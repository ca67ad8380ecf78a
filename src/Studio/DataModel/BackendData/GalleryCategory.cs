namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The category of a gallery model; anything the back end sends that is not listed is Other.
    /// </summary>
    public enum GalleryCategory
    {
        Other,
        Vehicles,
        PlaySets,
        City,
        Duplo,
        Animals,
        Dinosaurs,
        Monsters,
        Castle,
        Pirates,
    }
}
