using UnityEngine;

namespace Geoglyph.Game
{
    /// <summary>
    /// A map element made of a mesh.
    /// </summary>
    public interface IMeshObject
    {
        /// <summary>The element's mesh.</summary>
        Mesh Mesh { get; }
    }
}
