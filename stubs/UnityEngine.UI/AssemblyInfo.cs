// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Unity.TextMeshPro")]
