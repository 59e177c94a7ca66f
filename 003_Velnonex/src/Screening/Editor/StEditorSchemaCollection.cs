/*
 * Keeps the list of auto-trading schemas that belong to the strategy editor and writes them out as
 * one XML extension file. Load collects, from every extension kit, the schemas whose editor
 * attribute is "complete" or "incomplete". AddNewSchema also registers a new schema with the GUI
 * edit kit. WriteToFile opens the stream into the _writer field and resets _indent, and all the
 * private helpers write through that field and indent. WriteSchema and the helpers therefore work
 * only while WriteToFile has the stream open.
 */
namespace Velnonex.Screening.Editor
{
    using System;
    using System.Windows.Forms;
    using System.IO;
    using System.Text;
    using System.Collections;
    using Hephaestus.Command;
    using Hulk.Element;
    using Hulk.Engine;
    using Hulk.ReportGen;
    using Hulk.Indicator;
    using Hulk.Data;
    using Brarevan.ORT;
    using Velnonex.Environment;
    using Velnonex.Screening.Element;
using System.Collections.Generic;

    internal class StEditorSchemaCollection
    {
        public StEditorSchemaCollection()
        {
            _schemas = new List<AutoTradingSchema>();
        }

        public IEnumerable<AutoTradingSchema> Items {
            get { return _schemas; }
        }

        public void AddNewSchema( AutoTradingSchema schema )
        {
            // The schema is added to this list, gets the GUI edit kit as its owner and is also
            // appended to that kit's autotrading list.
            _schemas.Add( schema );
            schema.SetOwner( VelnonexRoot.SchemaRoot.GUIEditExtensionKit );
            VelnonexRoot.SchemaRoot.GUIEditExtensionKit.autotrading.Add( schema );
        }

        public AutoTradingSchema SchemaAt( int index )
        {
            // index must be in 0..Count-1, otherwise List throws ArgumentOutOfRangeException.
            return _schemas[index];
        }

        public void RemoveAt( int index )
        {
            // Removes the schema from this collection's list only; the GUI edit kit's autotrading
            // list is not touched here.
            _schemas.RemoveAt( index );
        }

        public string CreateNewID()
        {
            // Takes the largest number after the first two characters of each id and adds one,
            // e.g. ids ED03 and ED07 give "ED08" and an empty list gives "ED01"; D2 pads to at
            // least two digits, so 99 is followed by ED100, and a non-integer tail makes int.Parse
            // throw FormatException.
            int res = 0;
            foreach( var sc in _schemas ) {
                int n = int.Parse( sc.id.ParseMandatoryString().Substring( 2 ) );
                res = Math.Max( res, n );
            }
            return string.Format( "ED{0:D2}", res + 1 );
        }

        public void Load()
        {
            // Clearing first makes a repeated Load replace the list instead of adding duplicates;
            // a schema with no editor attribute reads as "" and is skipped like any other value.
            _schemas.Clear();
            foreach( ExtensionKit ext in VelnonexRoot.SchemaRoot.EnumExtensionKits() ) {
                foreach( AutoTradingSchema sc in ext.autotrading ) {
                    string type = sc.editor.ParseOptionalString( "" );
                    if( type == "complete" || type == "incomplete" ) {
                        _schemas.Add( sc );
                    }
                }
            }
        }

        /// <summary>
        /// The file is always written to the extension folder under the data home directory.
        /// With no schemas left, WriteToFile writes a kit that holds none.
        /// </summary>
        public void SaveIfNeeded()
        {
            // DataHomeDir is joined by plain concatenation, so it must already end with a path
            // separator.
            var tacDir = AutoTradingPlugin.Instance.VelnonexEnvironment.DataHomeDir + "extension";
            if( !Directory.Exists( tacDir ) ) {
                Directory.CreateDirectory( tacDir );
            }
            var filename = tacDir + '\\' + FILENAME;
            WriteToFile( filename );
        }

        public void WriteToFile( string filename )
        {
            // The file is written in shift_jis, the encoding stated in the header (the system
            // ANSI code page is not shift_jis everywhere: under Mono it is UTF-8).
            _writer = new StreamWriter( filename, false, Encoding.GetEncoding( "shift_jis" ) );
            // append is false, so an existing file is replaced; the finally block closes the
            // writer even if writing a schema throws, keeping whatever was written up to that
            // point.
            try {
                _writer.WriteLine( "<?xml version=\"1.0\" encoding=\"shift_jis\"?>" );
                _writer.WriteLine( string.Format( "<tactico-extension id=\"{0}\" version=\"1.0\">", "strategy_editor" ) );
                // Each autotrading element starts two spaces in, inside the root element.
                _indent = 2;
                foreach( AutoTradingSchema s in _schemas ) {
                    WriteSchema( s );
                }
                _writer.WriteLine( "</tactico-extension>" );
            } finally {
                _writer.Close();
            }
        }

        /// <summary>
        /// Attribute values are XML-escaped; element values are written as they are, without XML
        /// escaping, so a '&lt;' in one produces broken XML. Only the first entry, exit and losscut
        /// conditions are written, and each list must have at least one item.
        /// </summary>
        public void WriteSchema( AutoTradingSchema sc )
        {
            // StartElement leaves the start tag open so the attributes can follow, and the '>'
            // below closes it; omitted attributes are skipped.
            StartElement( "autotrading" );
            WriteAttribute( "id", ref sc.id );
            WriteAttribute( "editor", ref sc.editor );
            WriteAttribute( "description", ref sc.description );
            WriteAttribute( "title", ref sc.title );
            WriteAttribute( "longshort", ref sc.longshort );
            WriteAttribute( "initialCash", ref sc.initialCash );
            WriteAttribute( "maxDayCount", ref sc.maxDayCount );
            WriteAttribute( "maxDayCountAction", ref sc.maxDayCountAction );
            WriteAttribute( "misconfigTradeRule", ref sc.misconfigTradeRule );
            WriteAttribute( "exitAndLosscutConflict", ref sc.exitAndLosscutConflict );
            _writer.Write( '>' );
            NewLine();
            // Child elements get two more spaces, and the indent is restored before the end tag so
            // the next schema starts at the same depth.
            _indent += 2;
            WriteElementAndValueLn( "parameterDescription", ref sc.parameterDescription );
            WriteElementAndCDATALn( "filter", ref sc.filter );
            WriteCondition( "entry", sc.entry[0] );
            WriteCondition( "exit", sc.exit[0] );
            WriteCondition( "losscut", sc.losscut[0] );
            _indent -= 2;
            EndElement( "autotrading" );
            NewLine();
        }

        private void WriteCondition( string name, AutoTradingCondition condition )
        {
            // Written at the current indent with its type attribute and up to four CDATA children,
            // each skipped when it is omitted.
            StartElement( name );
            WriteAttribute( "type", ref condition.type );
            _writer.Write( '>' );
            NewLine();
            _indent += 2;
            WriteElementAndCDATALn( "condition", ref condition.condition );
            WriteElementAndCDATALn( "editorCondition", ref condition.editorCondition );
            WriteElementAndCDATALn( "sashine", ref condition.sashine );
            WriteElementAndCDATALn( "editorSashine", ref condition.editorSashine );
            _indent -= 2;
            EndElement( name );
            NewLine();
        }

        private void NewLine()
        {
            _writer.WriteLine();
        }

        private void StartElement( string name )
        {
            // Writes _indent spaces and then leaves the tag open for attributes or a closing '>'.
            for( int i = 0; i < _indent; ++i ) {
                _writer.Write( ' ' );
            }
            _writer.Write( '<' );
            _writer.Write( name );
        }

        private void EndElement( string name )
        {
            for( int i = 0; i < _indent; ++i ) {
                _writer.Write( ' ' );
            }
            _writer.Write( "</" );
            _writer.Write( name );
            _writer.Write( '>' );
        }

        private void WriteAttribute( string name, ref ORText data )
        {
            // An omitted value writes nothing, not even an empty attribute; SecurityElement.Escape
            // replaces <, >, &, " and ' with entity references.
            if( data.IsOmitted ) {
                return;
            }
            _writer.Write( ' ' );
            _writer.Write( name );
            _writer.Write( "=\"" );
            _writer.Write( System.Security.SecurityElement.Escape( data.Value ) );
            _writer.Write( '\"' );
        }

        private void WriteElementAndValueLn( string name, ref ORText data )
        {
            if( data.IsOmitted ) {
                return;
            }
            StartElement( name );
            _writer.Write( '>' );
            _writer.Write( data.Value );
            _writer.Write( "</" );
            _writer.Write( name );
            _writer.Write( '>' );
            NewLine();
        }

        private void WriteElementAndCDATALn( string name, ref ORText data )
        {
            if( data.IsOmitted ) {
                return;
            }
            // The value is wrapped in a CDATA section, so condition text can contain < and &
            // without escaping.
            StartElement( name );
            _writer.Write( '>' );
            _writer.Write( "<![CDATA[" );
            _writer.Write( data.Value );
            _writer.Write( "]]>" );
            _writer.Write( "</" );
            _writer.Write( name );
            _writer.Write( '>' );
            NewLine();
        }

        private const string FILENAME = "ATEditor.xml";

        private List<AutoTradingSchema> _schemas;
        private StreamWriter _writer;
        private int _indent;
    }
}
