/*
 * Unity component that owns a dynamic mesh on its MeshFilter and uploads a MeshData into it when a
 * different instance is assigned.
 */
using Dorvorio.Pres.MapObjects.Geometry;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class MeshObject : MapObjectVisualizerPart
    {
        public Mesh _mesh;

        public MeshData MeshData
        {
            get => _meshData;
            set
            {
                // Setting the same instance again does not re-upload, so in-place edits such as
                // NormalizeUvs need a new assignment path to reach the mesh.
                if (_meshData == value)
                {
                    return;
                }

                _meshData = value;
                _meshData.AssignTo(_mesh);
            }
        }

        private MeshData _meshData;
        
        public void Awake()
        {
            name = "MeshObject";
            if (_mesh != null)
            {
                DestroyImmediate(_mesh);
            }

            //https://stackoverflow.com/questions/41512858/unity-mesh-not-visible-with-enough-vertices
            _mesh = new Mesh();
            _mesh.MarkDynamic();
            // 32-bit indices let a single mesh address more than 65,535 vertices.
            _mesh.indexFormat = IndexFormat.UInt32;
            GetComponent<MeshFilter>().mesh = _mesh;
        }
    }
}
