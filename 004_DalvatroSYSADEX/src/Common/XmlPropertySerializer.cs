using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Common.Properties;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Serializador de lista de propriedades em xml
    /// </summary>
	public class XmlPropertySerializer
	{
        #region Constants

        /// <summary>
        /// With an empty prefix, elements and attributes are written unprefixed. Reading compares
        /// plain names and does not check the namespace.
        /// </summary>
        private const string XML_PREFIX = "";
        private const string XML_ROOT = "properties";
        private const string XML_NAMESPACE = "http://www.vendor.example/properties";
        private const string XML_DEFAULT_SECTION = "";
        /// <summary>
        /// ReadList and ReadAsList reject any child element with another name.
        /// </summary>
        private const string XML_LIST_ITEM = "item"; 
        private const string XML_ATTR_TYPE = "type";
        private const string XML_ATTR_COUNT = "count";
        private const string XML_ATTR_INDEX = "index";
        private const string XML_ATTR_KEY = "key";


        #endregion

        #region Fields

        private PropertyList ioList = null;
        private bool ibModifiedOnly = false;
        private bool ibIgnoreNonSerialized = false;
        private bool ibSaveNullValues = true;
        /// <summary>
        /// Created on first use by Serialize or Deserialize.
        /// </summary>
        private BinaryFormatter ioFormatter = null;

        #endregion

        #region Constructors

        /// <summary>
        /// construtor
        /// </summary>
        /// 
        /// <param name="aoList">Lista de propriedades que será serializada</param>
        /// 
        public XmlPropertySerializer( PropertyList aoList )
            : this( aoList, true, false )
        { }

        /// <summary>
        /// construtor
        /// </summary>
        /// 
        /// <param name="aoList">Lista de propriedades que será serializada</param>
        /// <param name="abModifiedOnly">Somente serializar itens que foram modificados</param>
        /// 
        public XmlPropertySerializer( PropertyList aoList, bool abModifiedOnly )
            : this( aoList, abModifiedOnly, false )
        {}

        /// <summary>
        /// construtor
        /// </summary>
        /// 
        /// <param name="aoList">Lista de propriedades que será serializada</param>
        /// <param name="abModifiedOnly">Somente serializar itens que foram modificados</param>
        /// <param name="abIgnoreNonSerialized">Ignora propriedades não serializáveis</param>
        /// 
        public XmlPropertySerializer( PropertyList aoList, bool abModifiedOnly, bool abIgnoreNonSerialized )
        {   
            // The list is held by reference, not copied. Load adds into it and Save writes
            // whatever it contains at call time.
            ioList = aoList;
            ibModifiedOnly = abModifiedOnly;
            ibIgnoreNonSerialized = abIgnoreNonSerialized;
        }

        #endregion

        #region Events

        /// <summary>
        /// Gerado quando uma propriedade está sendo serializada
        /// </summary>
        public event EventHandler< SerializeValueEventArgs > SerializeValue;

        /// <summary>
        /// Gerado quando uma propriedade está sendo carregada
        /// </summary>
        public event EventHandler<SerializeValueEventArgs> DeserializeValue;

        #endregion

        #region Methods

        /// <summary>
        /// When false, null entries are not written at all, so after loading the key is missing
        /// instead of holding null.
        /// </summary>
        public bool SaveNullValues
        {
            get { return ibSaveNullValues; }
            set { ibSaveNullValues = value; }
        }


        /// <summary>
        /// Carrega lista de propriedades a partir de um texto
        /// </summary>
        /// <param name="asXmlText">Texto XML com a lista de propriedades</param>
        /// 
        public void FromString( string asXmlText )
        {
            // Entries are added to the current list, which is not cleared first.
            Load( new StringReader( asXmlText ) );
        }

        /// <summary>
        /// Lista de propriedades
        /// </summary>        
        public PropertyList Properties
        {
            get { return ioList; }
        }

        /// <summary>
        /// Retorna xml com as propriedades serializadas
        /// </summary>
        public override string ToString()
        {
            // Save closes the writer, and its text is still readable after close.
            StringWriter loStream = new InternalStringWriter();
            Save( loStream );
            return loStream.ToString();
        }

        /// <summary>
        /// Salva propriedades em um arquivo
        /// </summary>
        /// <param name="asFileName">Nome do arquivo</param>
        /// 
        public void Save( string asFileName )
        {
            // The XML is built in memory before the file is opened, so a failure while serializing
            // leaves an existing file untouched. Otherwise the file is overwritten.
            using ( StringWriter loStream = new InternalStringWriter() )
            {
                Save( loStream );

                using ( StreamWriter loWriter = new StreamWriter( asFileName, false, Encoding.UTF8 ) )
                {
                    loWriter.Write( loStream.ToString() );
                }
            }
        }

        /// <summary>
        /// Salva propriedades em um stream
        /// </summary>
        /// <param name="aoStream">Stream dos dados</param>       
        /// 
        public void Save( Stream aoStream, Encoding aoEncoding )
        {
            // Disposing the StreamWriter also closes aoStream.
            using ( StreamWriter writer = new StreamWriter( aoStream, aoEncoding ) )
            {
                Save( writer );
            }
        }

        /// <summary>
        /// Salva propriedades em um stream
        /// </summary>
        /// <param name="aoStream">Stream dos dados</param>
        /// 
        public void Save( TextWriter aoStream )
        {
            XmlTextWriter writer = new XmlTextWriter( aoStream );
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            // The root is depth 0, so Load starts reading entries at depth 1.
            writer.WriteStartElement( XML_ROOT );
            writer.WriteAttributeString( "xmlns", XML_PREFIX, null, XML_NAMESPACE );
            WritePropertyList( writer, ioList );
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        /// <summary>
        /// Carrega propriedades a partir de uma seção do arquivo de configuração
        /// </summary>
        /// <param name="aoSection"></param>
        ///
        public void Load( XmlNode aoSection )
        {
            // The section is re-parsed from its outer XML, so its own element plays the root and
            // the same reader settings apply.
            Load( new StringReader( aoSection.OuterXml ) );
        }

        /// <summary>
        /// Carrega propriedades a partir de um arquivo
        /// </summary>
        /// <param name="asFileName">Nome do arquivo</param>
        /// 
        public void Load( string asFileName )
        {
            using ( StreamReader loReader = new StreamReader( asFileName ) )
            {
                Load( loReader );
            }
        }

        /// <summary>
        /// Carregas as propriedades a partir do arquivo de configuração padrão
        /// </summary>
        /// <returns>Aponta se foram encontradas as configurações</returns>
        /// 
        public bool LoadFromConfig( string sectionName )
        {
            // A missing section returns false and leaves the list unchanged.
            PropertyList loList = PropertyList.GetSection( sectionName );

            if ( loList != null )
            {
                ioList.AddRange( loList );
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Carrega lista de propriedades a partir de um resource
        /// </summary>
        /// <param name="asResourceName">Nome do resource</param>
        /// <param name="aoAssembly">Assembly onde o resource deve ser pesquisado</param>
        /// 
        public bool LoadResource( string asResourceName, Assembly aoAssembly )
        {
            // Encoding.Default depends on the platform and machine, so pass an explicit encoding
            // when the resource's is known.
            return LoadResource( null, asResourceName, aoAssembly, Encoding.Default );
        }

        /// <summary>
        /// Carrega lista de propriedades a partir de um resource
        /// </summary>
        /// <param name="asResourceName">Nome do resource</param>
        /// <param name="aoAssembly">Assembly onde o resource deve ser pesquisado</param>
        /// <param name="aoEncoding">Codificação do texto no resource</param>
        /// 
        public bool LoadResource( string asResourceName, Assembly aoAssembly, Encoding aoEncoding )
        {
            return LoadResource( null, asResourceName, aoAssembly, aoEncoding );
        }

        /// <summary>
        /// Carrega lista de propriedades a partir de um resource
        /// </summary>
        /// <param name="atType">Tipo que referencia o tipo referencia o assembly ou namespace 
        /// onde o resource será irá procurado</param>
        /// <param name="asResourceName">Nome do resource</param>
        /// <param name="aoAssembly">Assembly onde o resource deve ser pesquisado</param>
        /// 
        public bool LoadResource( Type atType, string asResourceName, Assembly aoAssembly )
        {
            return LoadResource( atType, asResourceName, aoAssembly, Encoding.Default );
        }

        /// <summary>
        /// Carrega lista de propriedades a partir de um resource
        /// </summary>
        /// <param name="atType">Tipo que referencia o tipo referencia o assembly ou namespace 
        /// onde o resource será irá procurado</param>
        /// <param name="aoAssembly">Assembly onde o resource deve ser pesquisado</param>
        /// <param name="asResourceName">Nome do resource</param>
        /// <param name="aoEncoding">Codificação do texto no resource</param>
        /// 
        public bool LoadResource( Type atType, string asResourceName, Assembly aoAssembly, Encoding aoEncoding )
        {
            Stream loStream;

            // Without a type the name must be the full manifest name. With a type, its namespace
            // is prefixed to the name.
            if ( atType == null )
                loStream = aoAssembly.GetManifestResourceStream( asResourceName );
            else
                loStream = aoAssembly.GetManifestResourceStream( atType, asResourceName );

            // A missing resource returns false instead of throwing.
            if ( loStream != null )
            {
                using ( StreamReader loReader = new StreamReader( loStream, aoEncoding ) )
                {
                    Load( loReader );
                }
                return true;
            }
            else
                return false;
        }
        
        /// <summary>
        /// Carrega propriedades a partir de um stream
        /// </summary>
        /// <param name="aoStream">Stream dos dados</param>
        /// 
        /// <remarks>O stream será fechado ao final da leitura</remarks>
        /// 
        public void Load( Stream aoStream, Encoding aoEncoding )
        {
            using ( StreamReader loReader = new StreamReader( aoStream, aoEncoding ) )
            {
                Load( loReader );
            }
        }

        /// <summary>
        /// Carrega propriedades a partir de um stream
        /// </summary>
        /// <param name="aoStream">Stream dos dados</param>
        /// 
        public void Load( TextReader aoStream )
        {
            XmlTextReader reader = new XmlTextReader( aoStream );
            // A document containing a DTD makes the reader throw, and no external resource is
            // resolved.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;
            ReadPropertyList( reader, ioList, 1 );
        }
        #endregion

        #region Events Methods

        /// <summary>
        /// Dispara evento de serialização
        /// </summary>
        /// <param name="asKey"></param>
        /// <param name="aoValue"></param>
        /// <returns></returns>
        /// 
        protected virtual bool OnSerializeValue( string asKey, ref object aoValue )
        {
            // A handler can replace the value, and setting Cancel makes the caller skip the entry.
            if ( SerializeValue != null )
            {
                SerializeValueEventArgs loArgs = new SerializeValueEventArgs( asKey, aoValue );
                SerializeValue( this, loArgs );
                aoValue = loArgs.Value;
                return loArgs.Cancel == false;
            }
            else
                return true;
        }

        /// <summary>
        /// Dispara evento de deserialização
        /// </summary>
        /// <param name="asKey"></param>
        /// <param name="aoValue"></param>
        /// <returns></returns>
        /// 
        protected virtual bool OnDeserializeValue( string asKey, ref object aoValue )
        {
            if ( DeserializeValue != null )
            {
                SerializeValueEventArgs loArgs = new SerializeValueEventArgs( asKey, aoValue );
                DeserializeValue( this, loArgs );
                aoValue = loArgs.Value;
                return loArgs.Cancel == false;
            }
            else
                return true;
        }
        #endregion

        #region Internal Methods

        #region Serialization Methods
        /// <summary>
        /// Serializa uma lista como XmlStyle.AsList
        /// </summary>
        /// <param name="aoReader"></param>
        /// <param name="aoDestList"></param>
        /// 
        private void ReadAsList( XmlTextReader aoReader, PropertyList aoDestList )
        {
            string lsName = null;
            Type loType = null;
            // The count attribute is required, since a missing one makes int.Parse throw.
            int liCount = int.Parse( aoReader.GetAttribute( XML_ATTR_COUNT ) );
            string lsList = aoReader.Name;
            // With count 0 nothing is read. The writer emits such an element self-closing, with no
            // end tag to stop at, so reading on would swallow the following siblings.
            bool lbStop = liCount == 0;

            while ( !lbStop && aoReader.Read() )
            {
                switch ( aoReader.NodeType )
                {
                    case XmlNodeType.Element:
                        if ( aoReader.Name != XML_LIST_ITEM )
                            throw new SYSADEXException( Messages.errUnexpectedNode, aoReader.Name );

                        // The key comes from the key attribute, not the element name, since every
                        // entry is written as an item element.
                        lsName = aoReader.GetAttribute( XML_ATTR_KEY );
                        object loValue = ProcessType( aoReader, out loType, aoDestList, lsName );
                        if ( loValue != null )
                            aoDestList.Add( lsName, loValue );
                        break;

                    case XmlNodeType.Text:
                        // The text belongs to the key of the item element just read.
                        aoDestList[ lsName ] = ProcessText( aoReader, loType );
                        break;

                    case XmlNodeType.EndElement:
                        lbStop = aoReader.Name == lsList;
                        break;
                }
            }
        }

        /// <summary>
        /// Realiza a leitura da lista de propriedades a partir de um xml
        /// </summary>
        /// <param name="aoReader">Objeto com acesso ao xml</param>
        /// <param name="aoDestList">Lista</param>
        /// <param name="aiStartDepth">Profundidade inicial</param>
        /// 
        protected void ReadPropertyList( XmlTextReader aoReader, PropertyList aoDestList, int aiStartDepth )
        {
            bool lbAsString = false ;
            bool lbHandled = false;
            Type loType = null;
            string lsName = null;
            string lsContext = null;
            bool lbStop = false;
            // In the top-level call the reader has not read yet, so this name is empty. No end tag
            // matches it and the loop runs to the end of the document. Nested calls stop at their
            // own element's end tag.
            string lsSection = aoReader.Name;            

            while ( !lbStop && aoReader.Read() )
            {
                switch ( aoReader.NodeType )
                {
                    // Elemento
                    case XmlNodeType.Element:

                        lbAsString = false;
                        lbHandled = false;
                        lsName = aoReader.Name;

                        // At the start depth, an element with a type attribute is a value. An
                        // element without one is a section whose children are keyed as
                        // section.child.
                        if ( aoReader.Depth == aiStartDepth )
                        {
                            string lsType = aoReader.GetAttribute( XML_ATTR_TYPE );

                            if ( !StringUtils.IsEmpty( lsType ) )
                                lsContext = "";
                            else
                            {
                                lsContext = lsName;
                                lbAsString = true;
                            }
                        }
                        else if ( aoReader.Depth == aiStartDepth + 1 )
                        {
                            // Example: <Db><Host type="System.String">x</Host></Db> gives the key
                            // "Db.Host". This matches the split on the first dot in GetXmlContext.
                            lsName = lsContext + "." + lsName;
                        }

                        if ( !lbAsString )
                        {
                            // ProcessType reads collections completely and returns them. For
                            // scalars it returns null, and the value is then taken from the
                            // following Text node, converted to loType.
                            object loValue = ProcessType( aoReader, out loType, aoDestList, lsName );

                            if ( loValue != null )
                            {
                                lbHandled = true;
                                if ( OnDeserializeValue( lsName, ref loValue ) )
                                    aoDestList.Add( lsName, loValue );
                            }
                        }
                        break;

                    // Texto
                    case XmlNodeType.Text:
                        // lbHandled keeps text read inside a collection element from being added a
                        // second time as a scalar.
                        if ( !lbHandled )
                        {
                            object loValue = ProcessText( aoReader, loType );
                            if ( OnDeserializeValue( lsName, ref loValue ) )
                                aoDestList.Add( lsName, loValue );
                        }
                        break;

                    // Fim do elemento
                    case XmlNodeType.EndElement:
                        lbStop = aoReader.Name == lsSection;
                        break;
                }
            }
        }

        /// <summary>
        /// Faz a leitura de uma lista (XmlStyle.AsString)
        /// </summary>
        /// <param name="aoReader"></param>
        /// <param name="aoDestList"></param>
        /// <param name="asSep"></param>
        /// 
        protected void ReadAsString( XmlTextReader aoReader, PropertyList aoDestList, string asSep )
        {
            bool lbStop = false;
            string lsList = aoReader.Name;

            while ( !lbStop && aoReader.Read() )
            {
                switch ( aoReader.NodeType )
                {
                    // Item
                    case XmlNodeType.Text:
                        // The whole text is one string of name=value pairs, split by SetString.
                        string lsValue = (string) ProcessText( aoReader, typeof( string ) );

                        // The default must match WriteAsString's, so a list saved without a
                        // separator reads back the same way.
                        if ( StringUtils.IsEmpty( asSep ) )
                            asSep = PropertyList.DEFAULT_SEPARATOR;

                        // WriteAsString writes EMPTY_LIST for a list with no entries. Skipping it
                        // leaves the list empty.
                        if ( lsValue != PropertyList.EMPTY_LIST )
                            aoDestList.SetString( lsValue, asSep );
                        break;

                    // Fim do elemento
                    case XmlNodeType.EndElement:
                        lbStop = aoReader.Name == lsList;
                        break;
                }
            }
        }

        /// <summary>
        /// Faz a leitura de uma lista
        /// </summary>
        /// <param name="aoReader"></param>
        /// <param name="aoDestList"></param>
        /// <param name="aoList"></param>
        /// 
        protected void ReadList( XmlTextReader aoReader, PropertyList aoDestList, object aoList )
        {
            int liIndex = 0;
            Type loType = null;
            IList loList = (IList) aoList;
            int liCount = int.Parse( aoReader.GetAttribute( XML_ATTR_COUNT ) );

            // Faz o buffer da lista, para não lançar exceção caso o index esteja fora do array;
            // uma lista de tipo valor (List<int>) recebe o valor padrão do tipo no lugar de null
            object loEmpty = aoList.GetType().IsGenericType ? ObjectUtils.GetDefault( aoList.GetType().GetGenericArguments()[ 0 ] ) : null;
            // Pre-filling to count lets items be assigned by index in any order. Example:
            // count="3" gives three defaults, and index 2 can be set before index 0.
            for ( int i = 0; i < liCount; i++ )
                loList.Add( loEmpty );
            
            string lsList = aoReader.Name;
            // Uma lista dentro de uma lista também se chama item: o fim é o da mesma profundidade
            int liDepth = aoReader.Depth;
            // A count of 0 stops at once. The element was written self-closing, so there is no end
            // tag that would end the loop.
            bool lbStop = liCount == 0;
            while ( !lbStop && aoReader.Read() )
            {
                switch ( aoReader.NodeType )
                {
                    // Item da lista
                    case XmlNodeType.Element:

                        if ( aoReader.Name != XML_LIST_ITEM )
                            throw new SYSADEXException( Messages.errUnexpectedNode, aoReader.Name );

                        // The index attribute is required and is kept for the following Text node
                        // of the same item.
                        liIndex = int.Parse( aoReader.GetAttribute( XML_ATTR_INDEX ) );

                        // Nested item metadata is read into the outer list under the name "item",
                        // not under the list's own key.
                        object loValue = ProcessType( aoReader, out loType, aoDestList, aoReader.Name );
                        if ( loValue != null )
                            loList[ liIndex ] = loValue;
                        break;

                    // Tipo string
                    case XmlNodeType.Text:

                        // The text path checks the index against the pre-filled size and reports
                        // it 1-based. Index 3 in a list of 3 reports 4 of 3.
                        if ( liIndex >= loList.Count )
                            throw new IndexOutOfRangeException( string.Format( Messages.errPropertyIndexOutOfRange, 
                                lsList, liIndex + 1, loList.Count ) );

                        // loType comes from the item's type attribute, so an item without one is
                        // stored as null.
                        loList[ liIndex ] = ProcessText( aoReader, loType );
                        break;

                    // Fim do elemento
                    case XmlNodeType.EndElement:
                        lbStop = aoReader.Name == lsList && aoReader.Depth == liDepth;
                        break;
                }
            }
        }

        /// <summary>
        /// Faz a leitura de uma lista das tags
        /// </summary>
        /// <param name="aoReader"></param>
        /// <param name="aoDestList"></param>
        /// <param name="aoList"></param>
        /// 
        protected void ReadDictionary( XmlTextReader aoReader, PropertyList aoDestList, object aoList, string asKey )
        {
            object lsKey = null;
            object lsValue = null;
            Type loType = null;
            string lsName = null;
            IDictionary loList = (IDictionary) aoList;

            string lsList = aoReader.Name;
            bool lbStop = false;
            while ( !lbStop && aoReader.Read() )
            {
                switch ( aoReader.NodeType )
                {
                    // Item da lista
                    case XmlNodeType.Element:

                        lsName = aoReader.Name;

                        // Entry is only a wrapper. Its Key and Value children read their metadata
                        // under "<dict key>_Key" and "<dict key>_Value", so asKey "Map" gives
                        // "Map_Value".
                        if ( lsName != "Entry" )
                        {
                            string lsProp = string.Format( "{0}_{1}", asKey, lsName );

                            object loValue = ProcessType( aoReader, out loType, aoDestList, lsProp );

                            if ( loValue != null )
                            {
                                if ( lsName == "Key" ) lsKey = loValue;

                                if ( lsName == "Value" )
                                {
                                    lsValue = loValue;
                                    
                                    // Metadata read for the value is moved to a child keyed by the
                                    // entry key, mirroring GetChildMetaData in WriteDictionary.
                                    // This depends on Key being read before Value, which is the
                                    // order WriteDictionary writes them.
                                    if ( lsKey != null && aoDestList.MetaData[ lsProp ] != null )
                                    {
                                        aoDestList.MetaData.Create( asKey ).AddChild( lsKey.ToString(), aoDestList.MetaData[ lsProp ] );
                                        aoDestList.MetaData.Remove( lsProp );
                                    }                                                                                                            
                                }
                            }
                        }
                        break;

                    // Tipo string
                    case XmlNodeType.Text:
                        if ( lsName == "Key" ) 
                            lsKey = ProcessText( aoReader, loType );
                        else if ( lsName == "Value" ) 
                            lsValue = ProcessText( aoReader, loType );
                        break;

                    // Fim do elemento
                    case XmlNodeType.EndElement:
                        if ( aoReader.Name == "Entry" )
                        {
                            if ( lsKey == null )
                                throw new SYSADEXException( Messages.errInvalidDictionaryKey );

                            // Hashtable and Dictionary throw on an existing key, so a duplicate
                            // Key stops the load.
                            loList.Add( lsKey, lsValue );
                            // A entrada seguinte começa sem chave nem valor (um valor nulo não é gravado)
                            lsKey = null;
                            lsValue = null;
                        }
                        else
                            lbStop = aoReader.Name == lsList;
                        break;
                }
            }
        }

        /// <summary>
        /// Faz a leitura da tipagem do valor
        /// </summary>
        /// <param name="aoReader"></param>
        /// <param name="atType"></param>
        /// <returns></returns>
        /// 
        protected object ProcessType( XmlTextReader aoReader, out Type atType, PropertyList aoDestList, string asElement )
        {
            object loValue = null;
            string lsType = aoReader.GetAttribute( XML_ATTR_TYPE );

            // Metadata is taken from this element's attributes before the reader moves on, and it
            // sets the style and separator used below.
            PropertyMetaData.ReadMetaData( aoReader, aoDestList, asElement );
            XmlStyle loStyle = (XmlStyle) aoDestList.MetaData.GetMetaData( asElement, "style" );
            string lsSep = (string) aoDestList.MetaData.GetMetaData( asElement, "separator" );

            if ( !StringUtils.IsEmpty( lsType ) )
                atType = Type.GetType( lsType, false );
            else
                atType = null;

            if ( atType != null )
            {
                if ( atType.IsArray || atType.IsSubclassOf( typeof( PropertyList ) ) ||
                    ObjectUtils.Implements( atType, typeof( IList ) ) || ObjectUtils.Implements( atType, typeof( IDictionary ) ) )
                {
                    // Arrays are collected in an ArrayList because their size is fixed. They are
                    // converted to the element type after reading.
                    if ( atType.IsArray )
                        loValue = new ArrayList();
                    else
                        loValue = Activator.CreateInstance( atType );

                    if ( loValue is PropertyList )
                    {
                        if ( loStyle == XmlStyle.AsString ) 
                            ReadAsString( aoReader, (PropertyList) loValue, lsSep );
                        else if ( loStyle == XmlStyle.AsList )
                            ReadAsList( aoReader, (PropertyList) loValue );
                        else
                            ReadPropertyList( aoReader, (PropertyList) loValue, aoReader.Depth + 1 );
                    }
                    else if ( loValue is IList )
                    {
                        // ReadList receives the destination list, not the new collection, so item
                        // metadata is stored on the outer list.
                        ReadList( aoReader, aoDestList, loValue );

                        if ( atType.IsArray )
                            loValue = ( (ArrayList) loValue ).ToArray( atType.GetElementType() );
                    }
                    else if ( loValue is IDictionary )
                        ReadDictionary( aoReader, aoDestList, loValue, asElement );
                }
            }

            return loValue;        
        }
        #endregion

        #region Normal Methods

        protected Type GetType( string asType, string asAssembly )
        {
            Type loType = null;

            if ( !StringUtils.IsEmpty( asType ) )
            {
                if ( StringUtils.IsEmpty( asAssembly ) )
                    loType = Type.GetType( asType );
                else
                {
                    Assembly loAssembly = Assembly.Load( asAssembly );
                    loType = loAssembly.GetType( asType );
                }
            }

            return loType;
        }

        /// <summary>
        /// Efetua a leitura do valor indicado pelo XMLReader
        /// </summary>
        /// <param name="aoReader"></param>
        /// <param name="atType"></param>
        /// <returns></returns>
        ///
        protected object ProcessText( XmlTextReader aoReader, Type atType )
        {
            object loValue = null;

            // Valor nulo é tratado de forma especial
            if ( atType != null && aoReader.Value != PropertyList.NULL_VALUE )
            {
                // Serializable types that are neither primitive nor string, such as DateTime or
                // enums, are Base64 binary. This mirrors WriteValue.
                if ( !atType.IsPrimitive && atType != typeof( string ) && atType.IsSerializable )
                    loValue = Deserialize( aoReader.Value, atType );
                else
                    loValue = Convert.ChangeType( aoReader.Value, atType );
            }

            if ( loValue is string )
                return loValue.ToString().Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace( "%n", Environment.NewLine ).Trim();
            else
                return loValue;
        }
        #endregion

        #endregion

        #region Private Methods
        #region Serialization Methods

        /// <summary>
        /// Persiste a lista de propriedades no formato Xml
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// 
        protected void WritePropertyList( XmlTextWriter aoWriter, PropertyList aoList )
        {
            WritePropertyList( aoWriter, aoList, null, null, null, null );
        }

        /// <summary>
        /// Persiste a lista de propriedades no formato Xml
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// 
        protected void WritePropertyList( XmlTextWriter aoWriter, PropertyList aoList, PropertyList aoOwner, 
            string asContext, string asElement )
        {
            WritePropertyList( aoWriter, aoList, aoOwner, asContext, asElement, null );
        }

        /// <summary>
        /// Persiste a lista de propriedades no formato Xml
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// 
        protected void WritePropertyList( XmlTextWriter aoWriter, PropertyList aoList, PropertyList aoOwner, string asContext,
            string asElement, PropertyMetaData aoMetaData )
        {
            XmlStyle loStyle = XmlStyle.Normal;
            string lsSep = null;
            string fullPropertyName = GetPropertyName( asContext, asElement );
            // Metadata passed in directly, as for dictionary values, takes precedence over the
            // owner's entry under context.name.
            PropertyMetaData md = aoMetaData != null ? aoMetaData : ( aoOwner != null ? aoOwner.MetaData[ fullPropertyName ] : null );

            if ( md != null )
            {
                loStyle = md.Style;
                lsSep = md.Separator;
            }

            if ( loStyle == XmlStyle.AsString )
                WriteAsString( aoWriter, aoList, lsSep );
            else if ( loStyle == XmlStyle.AsList )
                WriteAsList( aoWriter, aoList );
            else
                WriteNormal( aoWriter, aoList );
        }

        /// <summary>
        /// Serializa uma lista como XmlStyle.AsString
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// <param name="asSep"></param>
        ///
        protected void WriteAsString( XmlTextWriter aoWriter, PropertyList aoList, string asSep )
        {
            StringBuilder lsStr = new StringBuilder();

            if ( StringUtils.IsEmpty( asSep ) )
                asSep = PropertyList.DEFAULT_SEPARATOR;

            foreach ( DictionaryEntry poEntry in aoList )
            {
                string name = poEntry.Key.ToString();

                // Skipped entries leave no trace in the string. Nulls are written as NULL_VALUE
                // unless SaveNullValues is false.
                if ( IsNonSerialized( aoList, name ) || !IsModified( aoList, name ) || 
                    ( !ibSaveNullValues && poEntry.Value == null ) )
                    continue;

                object lsValue = poEntry.Value;

                if ( lsValue == null )
                    lsStr.Append( string.Format( "{0}={1}", name, PropertyList.NULL_VALUE ) ).Append( asSep );
                else
                    lsStr.Append( string.Format( "{0}={1}", name, FormatValue( lsValue ) ) ).Append( asSep );
            }

            // An empty list is written as the <empty> marker that ReadAsString skips
            if ( lsStr.Length > 0 )
                lsStr.Remove( lsStr.Length - asSep.Length, asSep.Length );
            else
                lsStr.Append( PropertyList.EMPTY_LIST );

            aoWriter.WriteString( lsStr.ToString() );
        }

        /// <summary>
        /// Serializa um lista como XmlStyle.AsList
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// 
        protected void WriteAsList( XmlTextWriter aoWriter, PropertyList aoList )
        {
            // Count is written even when 0, because ReadAsList requires the attribute.
            WriteAttribute( aoWriter, XML_ATTR_COUNT, aoList.Count.ToString() );

            if ( aoList.Count > 0 )
            {
                string lsContext, lsName;

                foreach ( string lsKey in aoList.Keys )
                {
                    GetXmlContext( lsKey, out lsContext, out lsName );
                    // The element is named item and the full key goes into the key attribute. The
                    // context split only affects the metadata lookup. This style applies no
                    // modified, non-serialized or event filtering.
                    WriteValue( aoWriter, aoList, lsContext, lsName, aoList[ lsKey ],
                      XML_ATTR_KEY, lsKey, false, null );
                }
            }
        }

        /// <summary>
        /// Serializa uma lista no estilo padrão
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// 
        protected void WriteNormal( XmlTextWriter aoWriter, PropertyList aoList )
        {
            string[] lsArray = new string[ aoList.Count ];
            aoList.Keys.CopyTo( lsArray, 0 );

            // Dot-less keys sort first, so they are written before any section element is opened.
            // If one came after a section, the section would be closed and an element with an
            // empty name started.
            Array.Sort( lsArray, new XmlComparer() );
            string lsCurrentSection = "";

            for ( int i = 0; i < lsArray.Length; i++ )
            {
                if ( IsNonSerialized( aoList, lsArray[ i ] ) ) 
                    continue;

                if ( !IsModified( aoList, lsArray[ i ] ) )
                    continue;

                object loValue = aoList[ lsArray[ i ] ];

                if ( loValue != null )
                {
                    // Values whose type is not serializable are skipped without notice.
                    if ( !loValue.GetType().IsSerializable )
                        continue;

                    // Any value with a Count property equal to 0 is skipped, so an empty
                    // collection is absent after reading instead of empty.
                    PropertyInfo prop = loValue.GetType().GetProperty( "Count" );

                    if ( prop != null )
                    {
                        object lValue = prop.GetValue( loValue, null );
                        if ( lValue != null && Convert.ToInt32( lValue ) == 0 )
                            continue;
                    }
                }

                string lsContext, lsName;
                GetXmlContext( lsArray[ i ], out lsContext, out lsName );
                // A section element is opened for each run of keys with the same context. Only the
                // first dot splits, so "A.B.C" gives section A and element "B.C".
                if ( lsCurrentSection != lsContext )
                {
                    if ( lsCurrentSection != "" )
                        aoWriter.WriteEndElement();

                    aoWriter.WriteStartElement( XML_PREFIX, lsContext, null );
                    lsCurrentSection = lsContext;
                }

                // The event runs after the section element is opened, so cancelling every entry of
                // a section still leaves an empty section element.
                if ( OnSerializeValue( lsArray[ i ], ref loValue ) )
                    WriteValue( aoWriter, aoList, lsCurrentSection, lsName, loValue, null, null, true, null );
            }

            if ( lsCurrentSection != "" )
                aoWriter.WriteEndElement();
        }

        /// <summary>
        /// Indica se o item deve ser serializado ou não
        /// </summary>
        /// <param name="aoList">Lista que contem o item</param>
        /// <param name="asKey">Chave</param>
        /// 
        protected bool IsNonSerialized( PropertyList aoList, string asKey )
        {
            // When ibIgnoreNonSerialized is true the NonSerialized set is not consulted, and those
            // keys are written too.
            if ( ibIgnoreNonSerialized )
                return false;
            else
                return aoList.NonSerialized.Contains( asKey );
        }

        /// <summary>
        /// Indica se o item deve ser serializado ou não
        /// </summary>
        /// <param name="aoList">Lista que contem o item</param>
        /// <param name="asKey">Chave</param>
        /// 
        protected bool IsModified( PropertyList aoList, string asKey )
        {
            // Modified-only is the default from the shorter constructors. Entries loaded and left
            // unchanged are then not saved.
            if ( ibModifiedOnly )
                return aoList.IsModified( asKey );
            else
                return true; 
        }

        /// <summary>
        /// Persiste uma lista de valores não indiretos(sub-elementos)
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// <param name="aoValue"></param>
        /// <remarks>Utilizado no processo de serialização</remarks>
        /// 
        protected void WriteList( XmlTextWriter aoWriter, PropertyList aoList, IList aoValue )
        {
            int i = 0;
            // Count goes first so the reader can pre-fill before items arrive in any order.
            WriteAttribute( aoWriter, XML_ATTR_COUNT, aoValue.Count.ToString() );

            if ( aoValue.Count > 0 )
            {
                foreach ( Object loEntry in aoValue )
                {
                    // A null entry is written as NULL_VALUE or omitted, according to
                    // SaveNullValues. If omitted, the reader leaves the pre-filled default at that
                    // index.
                    WriteValue( aoWriter, aoList, XML_LIST_ITEM, loEntry, XML_ATTR_INDEX, i.ToString(), null );
                    i++;
                }
            }
        }

        /// <summary>
        /// Persiste uma lista de valores não indiretos(sub-elementos)
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// <param name="aoValue"></param>
        /// <remarks>Utilizado no processo de serialização</remarks>
        /// 
        protected void WriteDictionary( XmlTextWriter aoWriter, PropertyList aoList, IDictionary aoValue, string asContext, string asName )
        {
            if ( aoValue.Count > 0 )
            {
                foreach ( DictionaryEntry loEntry in aoValue )
                {
                    aoWriter.WriteStartElement( XML_PREFIX, "Entry", null );                    
                    // Keys are written through ToString, so they are read back as strings whatever
                    // their original type.
                    WriteValue( aoWriter, aoList, "Key", loEntry.Key.ToString(), null, null, null );
                    PropertyMetaData md = aoList.MetaData[ GetPropertyName( asContext, asName ) ];

                    if ( md != null )
                        md = md.GetChildMetaData( loEntry.Key.ToString() );

                    WriteValue( aoWriter, aoList, "Value", loEntry.Value, null, null, md );
                    aoWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Obtém o contexto a partir da chave informada
        /// </summary>
        /// <param name="asKey">Chave</param>
        /// <param name="asContext">Contexto</param>
        /// <param name="asName">Nome</param>
        /// 
        protected void GetXmlContext( string asKey, out string asContext, out string asName )
        {
            int pos = asKey.IndexOf( '.' );

            // pos > 0 keeps a key with a leading dot, such as ".x", in the default section under
            // its full name.
            if ( pos > 0 )
            {
                asContext = asKey.Substring( 0, pos );
                asName = asKey.Substring( pos + 1 );
            }
            else
            {
                asContext = XML_DEFAULT_SECTION;
                asName = asKey;
            }
        }

        protected string GetPropertyName( string asContext, string asName )
        {
            if ( !string.IsNullOrEmpty( asContext ) )
                return asContext + "." + asName;
            else
                return asName;
        }
        #endregion
        #region Normal Methods
        /// <summary>
        /// Grava uma entrada da lista
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoList"></param>
        /// <param name="aoValue"></param>
        /// 
        protected void WriteValue( XmlTextWriter aoWriter, PropertyList aoList, string asName, object aoValue,
            string asAttrName, string asAttrValue, PropertyMetaData aoMetaData )
        {
            string lsName, lsContext;
            GetXmlContext( asName, out lsContext, out lsName );
            WriteValue( aoWriter, aoList, lsContext, lsName, aoValue, asAttrName, asAttrValue, true, aoMetaData );            
        }

        protected void WriteValue( XmlTextWriter aoWriter, PropertyList aoList, string asContext, string asName, object aoValue,
                string asAttrName, string asAttrValue, bool abIsTagName, PropertyMetaData aoMetaData )
        {
            if ( aoValue != null )
            {
                Type loType = aoValue.GetType();

                // Collections, primitives and strings are written as XML. Other serializable types
                // are written as Base64 text. A non-serializable non-null value writes nothing at
                // all.
                if ( aoValue is PropertyList ||
                    aoValue is IList ||
                    aoValue is IDictionary ||
                    loType.IsPrimitive ||
                    aoValue is string )
                {
                    if ( abIsTagName )
                        aoWriter.WriteStartElement( XML_PREFIX, asName, null );
                    else
                        aoWriter.WriteStartElement( XML_PREFIX, XML_LIST_ITEM, null );

                    if ( asAttrName != null )
                        WriteAttribute( aoWriter, asAttrName, asAttrValue );

                    // The type attribute must be on the start element, before any content, because
                    // ProcessType reads it there.
                    WriteType( aoWriter, aoList, asContext, asName, aoValue, aoMetaData );

                    if ( aoValue is PropertyList )
                        WritePropertyList( aoWriter, (PropertyList) aoValue, aoList, asContext, asName, aoMetaData );
                    else if ( aoValue is IList )
                        WriteList( aoWriter, aoList, (IList) aoValue );
                    else if ( aoValue is IDictionary )
                        WriteDictionary( aoWriter, aoList, (IDictionary) aoValue, asContext, asName );
                    else if ( loType.IsPrimitive || aoValue is string )
                        aoWriter.WriteString( FormatValue( aoValue ) );

                    aoWriter.WriteEndElement();
                }
                else if ( loType.IsSerializable )
                {
                    if ( abIsTagName )
                        aoWriter.WriteStartElement( XML_PREFIX, asName, null );
                    else
                        aoWriter.WriteStartElement( XML_PREFIX, XML_LIST_ITEM, null );

                    if ( asAttrName != null )
                        WriteAttribute( aoWriter, asAttrName, asAttrValue );

                    WriteType( aoWriter, aoList, asContext, asName, aoValue );
                    aoWriter.WriteString( Serialize( aoValue ) );
                    aoWriter.WriteEndElement();
                }
            }
            else if ( ibSaveNullValues )
            {
                if ( abIsTagName )
                    aoWriter.WriteStartElement( XML_PREFIX, asName, null );
                else
                    aoWriter.WriteStartElement( XML_PREFIX, XML_LIST_ITEM, null );

                if ( asAttrName != null )
                    WriteAttribute( aoWriter, asAttrName, asAttrValue );

                // A null is written with no type attribute, and ProcessText returns null when
                // there is no type.
                aoWriter.WriteString( PropertyList.NULL_VALUE );
                aoWriter.WriteEndElement();
            }
        }
        #endregion
        #region Auxiliary Methods
        /// <summary>
        /// Escreve um atributo
        /// </summary>
        /// 
        protected void WriteAttribute( XmlTextWriter aoWriter, string asName, string asValue )
        {
            aoWriter.WriteStartAttribute( XML_PREFIX, asName, null );
            aoWriter.WriteString( asValue );
            aoWriter.WriteEndAttribute();

        }

        /// <summary>
        /// Escreve o tipo do objeto que está sendo persistido
        /// </summary>
        /// <param name="aoWriter"></param>
        /// <param name="aoValue"></param>
        /// 
        protected void WriteType( XmlTextWriter aoWriter, PropertyList aoList, string asContext, string asName, object aoValue )
        {
            WriteType( aoWriter, aoList, asContext, asName, aoValue, null );
        }

        protected void WriteType( XmlTextWriter aoWriter, PropertyList aoList, string asContext, string asName, object aoValue,
            PropertyMetaData aoMetaData )
        {
            // Informa o nome qualificado apenas para tipos de outros assemblies
            if ( aoValue.GetType().Assembly.GetName().Name != "mscorlib" &&
                !aoValue.GetType().Assembly.Equals( this.GetType().Assembly ) )
                WriteAttribute( aoWriter, XML_ATTR_TYPE, aoValue.GetType().AssemblyQualifiedName );
            else
                WriteAttribute( aoWriter, XML_ATTR_TYPE, aoValue.GetType().FullName );
            
            // Dictionary values pass their own metadata. Everything else is looked up by
            // context.name on the owning list.
            if ( aoMetaData != null )
                PropertyMetaData.WriteMetaData( aoWriter, aoMetaData );
            else
                PropertyMetaData.WriteMetaData( aoWriter, aoList, GetPropertyName( asContext, asName ) );
        }

        /// <summary>
        /// Formata o valor escrito no xml
        /// </summary>
        /// <param name="aoValue">Valor</param>
        /// <returns>Valor formatado</returns>
        /// 
        protected string FormatValue( object aoValue )
        {
            if ( aoValue is string )
                return aoValue.ToString().Replace( Environment.NewLine, "%n" );
            else
                return aoValue.ToString();
        }

        private string Serialize( object aoValue )
        {    
            // The formatter is created on first use and reused by both Serialize and Deserialize.
            if ( ioFormatter == null )
                ioFormatter = new BinaryFormatter();
            
            string lsValue;

            using ( MemoryStream ms = new MemoryStream() )
            {
                ioFormatter.Serialize( ms, aoValue );
                // Base64 lets the binary payload go into XML text.
                lsValue = Convert.ToBase64String( ms.ToArray() );
            }

            return lsValue;            
        }


        private object Deserialize( string asValue, Type atType )
        {
            if ( ioFormatter == null )
                ioFormatter = new BinaryFormatter();

            object loResult;
            byte[] buffer = Convert.FromBase64String( asValue );

            using ( MemoryStream ms = new MemoryStream( buffer ) )
                loResult = ioFormatter.Deserialize( ms );

            return loResult;
        }
        #endregion
        #endregion

        #region Local Classes

		/// <summary>
		/// Keys without a dot sort before dotted keys, and ordinary string comparison applies
		/// within each group. Example: {"B.x", "Z", "A.y"} sorts to Z, A.y, B.x. A leading dot
		/// counts as no dot, matching GetXmlContext.
		/// </summary>
		protected class XmlComparer : IComparer
        {
            public int Compare( object x, object y )
            {
                string first = x.ToString();
                string second = y.ToString();

                int x1 = first.IndexOf( '.' ),
                    x2 = second.IndexOf( '.' );

                if ( ( x1 > 0 && x2 > 0 ) || ( x1 <= 0 && x2 <= 0 ) )
                    return string.Compare( first, second );
                else
                    if ( x1 > 0 )
                        return 1;
                    else
                        return -1;
            }
        }

        class InternalStringWriter : StringWriter
        {
            /// <summary>
            /// Reporting UTF-8 makes the XML declaration name utf-8 instead of StringWriter's
            /// UTF-16, matching the UTF-8 file written by Save(string).
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        #endregion
	}	

    /// <summary>
    /// Argumentos para os eventos de serialização de chaves da lista
    /// </summary>
	public class SerializeValueEventArgs : EventArgs
    {
        #region Fields

        private string isKey;
        private object ioValue;
        private bool ibCancel = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="asKey">Chave</param>
        /// <param name="aoValue">Valor</param>
        /// 
        public SerializeValueEventArgs( string asKey, object aoValue )
        {
            isKey = asKey;
            ioValue = aoValue;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Chave
        /// </summary>
        public string Key
        {
            get { return isKey; }
        }

        /// <summary>
        /// Valor da chave
        /// </summary>
        public object Value
        {
            get { return ioValue; }
            set { ioValue = value; }
        }

        /// <summary>
        /// Cancela a operação de serialização/desserialização
        /// </summary>
        public bool Cancel
        {
            // Setting Cancel makes OnSerializeValue or OnDeserializeValue return false, and the
            // entry is then not written or not added.
            get { return ibCancel; }
            set { ibCancel = value; }
        }

        #endregion
    }
}
