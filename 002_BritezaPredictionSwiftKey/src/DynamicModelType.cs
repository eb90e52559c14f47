namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// The type of dynamic (user) model to use.
    /// </summary>
    public enum DynamicModelType
    {
        /// <summary>
        /// The primary dynamic model.
        /// </summary>
        PrimaryDynamicModel,

        /// <summary>
        /// The other dynamic model.
        /// </summary>
        OtherDynamicModel,

        /// <summary>
        /// The cluster dynamic model, the default of the native model set descriptions.
        /// </summary>
        Cluster,
    }
}
