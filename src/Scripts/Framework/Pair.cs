namespace Geoglyph.Framework
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    public class Pair<T1, T2>
    {
        /// <summary>The first value.</summary>
        public T1 First;

        /// <summary>The second value.</summary>
        public T2 Second;

        /// <summary>Makes a pair of the two values.</summary>
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
