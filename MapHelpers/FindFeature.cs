namespace MapHelpers
{
	/// <summary>
	/// Wraps the IdentifyFeature with the searched layer name and field name
	/// </summary>
	public class FindFeature
	{
        public string Value { get; set; }       //the value of the match results
        public string LayerName { get; set; }   //layer name of the match results
        public string FieldName { get; set; }   //field name of match results
        /// <summary>
        /// May be null, so read HasGeometry instead of dereferencing this for shading.
        /// </summary>
        public IdentifyFeature idFeat { get; set; } //related feature of the match (for graphic shading)

        /// <summary>
        /// Does this feature have geometry, if it includes a related identify feature
        /// </summary>
        public bool HasGeometry
        {
            get
            {
                // A match without a related identify feature reports no geometry instead of
                // throwing.
                if (idFeat == null)
                {
                    return false;
                }
                else
                {
                    return idFeat.HasGeometry;
                }
            }
        }
	}
}
