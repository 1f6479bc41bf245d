/*
 * Makes AbstractSettings usable directly: each constructor hands its source (a property list, an
 * assembly, a file name, a section name or a file) straight to the base, and the setup hook does
 * nothing. The static Global slot holds one shared instance that callers assign, and it stays null
 * until they do.
 */
using System.Reflection;
using System.IO;

namespace Dalvatro.SYSADEX.Common
{
    public class GenericSettings : AbstractSettings
    {
        #region Fields

        /// <summary>
        /// Backing field for Global; it is shared by every caller and read or written without any
        /// locking.
        /// </summary>
        private static GenericSettings soGlobal;

        #endregion

        #region Constructors

        /// <summary>
        /// The cast selects the base constructor that takes a PropertyList, because a bare null
        /// would match several of its reference-typed overloads.
        /// </summary>
        public GenericSettings()
            : base( (PropertyList) null )
        {}

        public GenericSettings( PropertyList aoItems )
            : base( aoItems )
        { }

        public GenericSettings( Assembly aoAssembly )
            : base( aoAssembly )
        { }

        public GenericSettings( Assembly aoAssembly, string asFileName )
            : base( aoAssembly, asFileName )
        {}

        public GenericSettings( string asSectionName )
            : base( asSectionName )
        { }

        public GenericSettings( FileInfo aoFile )
            : base( aoFile )
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Configurações globais da aplicação
        /// </summary>
        public static GenericSettings Global
        {
            get { return soGlobal; }
            set { soGlobal = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing, so this type adds no settings of its own.
        /// </summary>
        protected override void InitSettings()
        { /* não faz nada */}
        #endregion
    }
}
