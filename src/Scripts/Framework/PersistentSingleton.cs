namespace Geoglyph.Framework
{
    /// <summary>
    /// A component whose instance in the first level lasts across scene loads and stays the only one; one is made on
    /// first use when none exists.
    /// </summary>
    public class PersistentSingleton<T> : Singleton<T> where T : PersistentSingleton<T>
    {
    }
}
