using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The icons of the data types (layers, lists, map objects); each asset holds one full set.
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Theme/Assets/Iconsets/Data Types")]
    public class DataTypeIconSet : ScriptableObject
    {
        [SerializeField]
        private Sprite _structuralElements;

        [SerializeField]
        private Sprite _faultsAndBoundaries;

        [SerializeField]
        private Sprite _publishedPlayOutlines;

        [SerializeField]
        private Sprite _prospect;

        [SerializeField]
        private Sprite _licence;

        [SerializeField]
        private Sprite _field;

        [SerializeField]
        private Sprite _discovery;

        [SerializeField]
        private Sprite _mainFacility;

        [SerializeField]
        private Sprite _fpsoFacility;

        [SerializeField]
        private Sprite _subseaFacility;

        [SerializeField]
        private Sprite _factory;

        [SerializeField]
        private Sprite _powerTransformer;

        [SerializeField]
        private Sprite _windTurbine;

        [SerializeField]
        private Sprite _wellbore;

        [SerializeField]
        private Sprite _wellpath;

        [SerializeField]
        private Sprite _pipeline;

        [SerializeField]
        private Sprite _geoSurface;

        [SerializeField]
        private Sprite _company;

        [SerializeField]
        private Sprite _blocks;

        [SerializeField]
        private Sprite _quadrants;

        [SerializeField]
        private Sprite _subAreas;

        [SerializeField]
        private Sprite _powerLine;

        [SerializeField]
        private Sprite _possibleCoral;

        [SerializeField]
        private Sprite _bAA;

        [SerializeField]
        private Sprite _coral;

        [SerializeField]
        private Sprite _boulder;

        [SerializeField]
        private Sprite _velvotia;

        /// <summary>StructuralElements (blank when unassigned).</summary>
        public Sprite StructuralElements => _structuralElements.OrBlank();

        /// <summary>FaultsAndBoundaries (blank when unassigned).</summary>
        public Sprite FaultsAndBoundaries => _faultsAndBoundaries.OrBlank();

        /// <summary>PublishedPlayOutlines (blank when unassigned).</summary>
        public Sprite PublishedPlayOutlines => _publishedPlayOutlines.OrBlank();

        /// <summary>Prospect (blank when unassigned).</summary>
        public Sprite Prospect => _prospect.OrBlank();

        /// <summary>Licence (blank when unassigned).</summary>
        public Sprite Licence => _licence.OrBlank();

        /// <summary>Field (blank when unassigned).</summary>
        public Sprite Field => _field.OrBlank();

        /// <summary>Discovery (blank when unassigned).</summary>
        public Sprite Discovery => _discovery.OrBlank();

        /// <summary>MainFacility (blank when unassigned).</summary>
        public Sprite MainFacility => _mainFacility.OrBlank();

        /// <summary>FpsoFacility (blank when unassigned).</summary>
        public Sprite FpsoFacility => _fpsoFacility.OrBlank();

        /// <summary>SubseaFacility (blank when unassigned).</summary>
        public Sprite SubseaFacility => _subseaFacility.OrBlank();

        /// <summary>Factory (blank when unassigned).</summary>
        public Sprite Factory => _factory.OrBlank();

        /// <summary>PowerTransformer (blank when unassigned).</summary>
        public Sprite PowerTransformer => _powerTransformer.OrBlank();

        /// <summary>WindTurbine (blank when unassigned).</summary>
        public Sprite WindTurbine => _windTurbine.OrBlank();

        /// <summary>Wellbore (blank when unassigned).</summary>
        public Sprite Wellbore => _wellbore.OrBlank();

        /// <summary>Wellpath (blank when unassigned).</summary>
        public Sprite Wellpath => _wellpath.OrBlank();

        /// <summary>Pipeline (blank when unassigned).</summary>
        public Sprite Pipeline => _pipeline.OrBlank();

        /// <summary>GeoSurface (blank when unassigned).</summary>
        public Sprite GeoSurface => _geoSurface.OrBlank();

        /// <summary>Company (blank when unassigned).</summary>
        public Sprite Company => _company.OrBlank();

        /// <summary>Blocks (blank when unassigned).</summary>
        public Sprite Blocks => _blocks.OrBlank();

        /// <summary>Quadrants (blank when unassigned).</summary>
        public Sprite Quadrants => _quadrants.OrBlank();

        /// <summary>SubAreas (blank when unassigned).</summary>
        public Sprite SubAreas => _subAreas.OrBlank();

        /// <summary>PowerLine (blank when unassigned).</summary>
        public Sprite PowerLine => _powerLine.OrBlank();

        /// <summary>PossibleCoral (blank when unassigned).</summary>
        public Sprite PossibleCoral => _possibleCoral.OrBlank();

        /// <summary>BAA (blank when unassigned).</summary>
        public Sprite BAA => _bAA.OrBlank();

        /// <summary>Coral (blank when unassigned).</summary>
        public Sprite Coral => _coral.OrBlank();

        /// <summary>Boulder (blank when unassigned).</summary>
        public Sprite Boulder => _boulder.OrBlank();

        /// <summary>Velvotia (blank when unassigned).</summary>
        public Sprite Velvotia => _velvotia.OrBlank();
    }
}
