namespace SwarmData.Collision
{
    /// <summary>
    /// How CollisionContext.HitTest picks its answer from the elements a ray crosses.
    /// </summary>
    public enum ResultType
    {
        /// <summary>The first element found that the ray crosses; the search stops there.</summary>
        Any,

        /// <summary>The nearest element the ray crosses.</summary>
        Min,

        /// <summary>The nearest element the ray crosses, with every crossing counted.</summary>
        Ordered,
    }
}
