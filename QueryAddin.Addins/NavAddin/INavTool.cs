namespace NavAddin
{
    /// <summary>
    /// A map tool that ToolBehavior makes current (Check) and drops again (Uncheck)
    /// </summary>
    public interface INavTool
    {
        /// <summary>
        /// SetTool calls Uncheck on the previous tool before Check on the next one.
        /// </summary>
        void Check();
        void Uncheck();
    }
}
