namespace Heroes.Common.Balance {
    /// <summary>
    /// Implicit values 0 to 2, so NotAvailable is the default.
    /// </summary>
    public enum PointState { NotAvailable, Available, Completed }
}
