namespace DataTypes.MapSearch
{
    /// <summary>
    /// What a search service call carries besides its query.
    /// </summary>
    public class SearchParameterModel
    {
        public string BingMapsKey { get; set; }
        public string AppExFORMCode { get; set; }
        public string Culture { get; set; }
        public string Market { get; set; }
        public string UserRegion { get; set; }
        public bool Ready { get; set; }
    }
}
