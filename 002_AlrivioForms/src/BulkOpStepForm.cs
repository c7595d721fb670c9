/*
 * Dialog that edits one bulk operation step. ShowDialog(template, pond, interData) fills the
 * controls from an optional template and enables only the controls the selected kind uses. On OK
 * it builds a new step from those controls. Column mappings live in the in-memory mapTable and are
 * shown through a list panel: mapToScreen loads them and screenToMap reads them back. The
 * changedInCode flag makes the record-type and table change handlers do nothing while code sets
 * values, so loading a template does not rebuild the mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Alrivio.Util;
using Alrivio.Data;

namespace Alrivio.Forms
{
    public partial class BulkOpStepForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Has two string columns, source column ("From") and destination field ("To"). The
        /// constructor puts it in its own data set because the memory data manager is built from
        /// mapTable.DataSet.
        /// </summary>
        private AxDataTable mapTable = new AxDataTable( "map" );

        /// <summary>
        /// True while code is filling controls, which makes the eRecordType and eAffectedTable
        /// handlers return early. The eKind handler does not check it, so setAbilities also runs
        /// when code changes the kind.
        /// </summary>
        private bool changedInCode;
        private AxDataSet interData;
        private AxPond pond;

        public BulkOpStepForm()
        {
            InitializeComponent();

            changedInCode = true;

            eKind.Items.AddRange( BulkOpStep.KINDDESCRIPTIONS );
            // The selected index is cast straight to BulkOpStepKind elsewhere, so the entries
            // before index 8 must stay in enum order.
            eKind.Items.RemoveAt( 8 );

            // This order must follow MassageKind, because SelectedIndex is cast to that enum.
            eMassageKind.Properties.Items.AddRange( new string[] { "Trim spaces", "Truncate text" } );

            AxDataSet mapSet = new AxDataSet();
            mapSet.Tables.Add( mapTable );
            mapTable.Columns.Add( "TempColumnName", typeof( string ) ).Caption = "From";
            mapTable.Columns.Add( "FieldName", typeof( string ) ).Caption = "To";

            changedInCode = false;
        }

        public BulkOpStep ShowDialog( BulkOpStep template, AxPond pond, AxDataSet interData )
        {
            this.interData = interData;
            this.pond = pond;

            changedInCode = true;

            // These defaults are set first so that a null template still leaves a valid kind and
            // massage choice.
            eKind.SelectedIndex = 0;
            eMassageKind.SelectedIndex = 0;

            eRecordType.Properties.Items.Clear();
            eRecordType.Properties.Items.AddRange( pond.GetAllTypeNames() );

            eAffectedTable.Properties.Items.Clear();
            if ( interData != null )
            {
                foreach ( DataTable dt in interData.Tables )
                {
                    eAffectedTable.Properties.Items.Add( dt.TableName );
                }
            }

            // Selects the first intermediate table so that, without a template, the column choices
            // and the mapping have a source.
            if ( eAffectedTable.Properties.Items.Count > 0 )
            {
                eAffectedTable.SelectedIndex = 0;
            }

            if ( template != null )
            {
                eKind.SelectedIndex = (int)template.Kind;
                eReadFile.Text = template.ReadFileName;
                eWriteFile.Text = template.WriteFileName;
                eAffectedTable.Text = template.AffectedTableName;
                eAffectedColumn.Text = template.AffectedColumnName;
                eRecordType.Text = template.TypeName;
                eMassageKind.SelectedIndex = (int)template.MassageKind;
                eStringArg1.Text = template.StringArg1;
                eIntArg1.Value = template.IntArg1;
            }

            // Runs after the template's table name is set, so the column list matches that table.
            populateColumnChoices();

            bool creating = ( template == null );

            // With no template, the mapping starts from the table's columns with guessed
            // destination names. With a template, its saved map is kept and unmapped columns are
            // appended with blank destinations. A template whose map is null is treated like a new
            // step.
            mapToScreen( creating ? null : template.ColumnMap, creating );

            setAbilities();

            changedInCode = false;

            // changedInCode is cleared before the modal loop so that user changes to the record
            // type or table rebuild the mapping.
            if ( ShowDialog() != System.Windows.Forms.DialogResult.OK )
            {
                return null;
            }

            // Called before screenToMap reads mapTable, so that an edit still open in the grid is
            // ended first.
            eMapping.StopEditingDataCell( true );

            // ColumnMap is null unless the map box is enabled, which happens only for the three
            // fish kinds. AffectedTableName is taken raw even when its control is disabled, unlike
            // the other text fields.
            return new BulkOpStep()
            {
                AffectedTableName = eAffectedTable.Text,
                AffectedColumnName = ctrlText_DisabledNull( eAffectedColumn ),
                IntArg1 = (int)eIntArg1.Value,
                Kind = (BulkOpStepKind)eKind.SelectedIndex,
                MassageKind = (MassageKind)eMassageKind.SelectedIndex,
                ReadFileName = ctrlText_DisabledNull( eReadFile ),
                WriteFileName = ctrlText_DisabledNull( eWriteFile ),
                ColumnMap = ( eMapBox.Enabled ? screenToMap() : null ),
                StringArg1 = ctrlText_DisabledNull( eStringArg1 ),
                TypeName = ctrlText_DisabledNull( eRecordType )
            };
        }

        /// <summary>
        /// Refills the affected-column list from the intermediate table named in eAffectedTable.
        /// The list stays empty if there is no data set or no table of that name.
        /// </summary>
        private void populateColumnChoices()
        {
            eAffectedColumn.Properties.Items.Clear();

            if ( interData == null )
            {
                return;
            }

            DataTable table = interData.Tables[eAffectedTable.Text];

            if ( table == null )
            {
                return;
            }

            foreach ( DataColumn dc in table.Columns )
            {
                eAffectedColumn.Properties.Items.Add( dc.ColumnName );
            }
        }

        /// <summary>
        /// Skips deleted rows and any row whose source or destination is null or empty, so blank
        /// destination rows appended by mapToScreen are dropped.
        /// </summary>
        private List<BulkOpMapping> screenToMap()
        {
            List<BulkOpMapping> r = new List<BulkOpMapping>();

            foreach ( DataRow dr in mapTable.Rows )
            {
                if ( dr.RowState == DataRowState.Deleted )
                {
                    continue;
                }

                if ( dr.IsNull( 0 ) || ( (string)dr[0] ).Length == 0 )
                {
                    continue;
                }

                if ( dr.IsNull( 1 ) || ( (string)dr[1] ).Length == 0 )
                {
                    continue;
                }

                r.Add( new BulkOpMapping( (string)dr[0], (string)dr[1] ) );
            }

            return r;
        }

        /// <summary>
        /// Rebuilds mapTable and the list panel in this order: saved mappings, then each table
        /// column not already used as a source, then the combo choices and a fresh list controller
        /// bound to mapTable.
        /// </summary>
        private void mapToScreen( List<BulkOpMapping> map, bool creating )
        {
            mapTable.Rows.Clear();

            if ( map != null )
            {
                foreach ( BulkOpMapping mapping in map )
                {
                    mapTable.Rows.Add( mapping.TempColumnName, mapping.FieldName );
                }
            }

            // Marks the loaded mappings as unchanged; rows appended after this point keep the
            // Added state.
            mapTable.AcceptChanges();

            if ( map == null )
            {
                creating = true;
            }


            // Source list:
            // get columns from table,
            // skip those already mapped

            DataTable dt = null;

            if ( interData != null )
            {
                dt = interData.Tables[eAffectedTable.Text];

                if ( dt != null )
                {
                    foreach ( DataColumn dc in dt.Columns )
                    {
                        string sourceName = dc.ColumnName;
                        bool ignore = false;

                        if ( map != null )
                        {
                            foreach ( BulkOpMapping m in map )
                            {
                                if ( m.TempColumnName == sourceName )
                                {
                                    ignore = true;
                                    break;
                                }
                            }
                        }

                        if ( !ignore )
                        {
                            string destName = "";
                            if ( creating )
                            {
                                // Splits into at most 3 parts and keeps the last one. For example,
                                // if the separator is '.', "a.b.c.d" gives "a", "b", "c.d", and
                                // the guessed destination is "c.d".
                                string[] parts = sourceName.Split( AxUtil.SPLITBY_DOT, 3 );
                                if ( parts.Length > 0 )
                                {
                                    destName = parts[parts.Length - 1];
                                }
                            }

                            mapTable.Rows.Add( sourceName, destName );
                        }
                    }
                }
            }


            // Source list string
            StringBuilder combinedString = new StringBuilder( "c:combo" );
            // Combo choices are "c:combo" followed by tab-separated names. With no table, the
            // source combo has no choices.
            if ( dt != null )
            {
                foreach ( DataColumn dc in dt.Columns )
                {
                    combinedString.Append( '\t' + dc.ColumnName );
                }
            }

            // Destination list string
            StringBuilder destString = new StringBuilder( "c:combo" );

            AxPond typePond;
            // Destination choices are the field names of the type in eRecordType, read from
            // whichever pond GetLinkedAxisType returns through typePond. If no type is found, the
            // destination combo is empty.
            AxCompoundType type = pond.GetLinkedAxisType( eRecordType.Text,
                 out typePond );

            if ( type != null )
            {
                List<AxFieldInfo> finfos = typePond.GetFieldInfo( type );
                foreach ( AxFieldInfo afi in finfos )
                {
                    destString.Append( '\t' + afi.Name );
                }
            }

            // repeater
            ListNut ln = new ListBuilder( mapTable ).Result;
            // A new builder, data manager and controller are created on every call, and eMapping
            // is initialised again with them.
            ln.Repeater.Cells[0].Width = 200;
            ln.Repeater.Cells[1].Width = 200;

            // setup cells
            ( (CellData)ln.Repeater.Cells[0] ).Ctrl = combinedString.ToString();
            ( (CellData)ln.Repeater.Cells[1] ).Ctrl = destString.ToString();

            // data mgr
            MemoryDataManager dataMgr = new MemoryDataManager( new AxParameterShed(), (AxDataSet)mapTable.DataSet, null );

            // listcontroller
            ListController lc = new ListController( ln, null, dataMgr, "map", Font, false,
                 eMapping.NestedScrollbarProvider );
            lc.InitTopData();

            // init the panel
            eMapping.Init( null, lc );
        }

        /// <summary>
        /// Returns null for a disabled control or one whose trimmed text is empty, and the trimmed
        /// text otherwise. This is how fields the step kind does not use come back as null.
        /// </summary>
        private string ctrlText_DisabledNull( System.Windows.Forms.Control ctrl )
        {
            if ( !ctrl.Enabled )
            {
                return null;
            }
            string r = ctrl.Text.Trim();
            if ( r.Length == 0 )
            {
                return null;
            }
            return r;
        }

        private void eKind_SelectedIndexChanged( object sender, EventArgs e )
        {
            setAbilities();
        }

        /// <summary>
        /// Read file is enabled for Mailmerge and Email, and write file for Mailmerge and Export.
        /// Affected column is enabled for Massage and Email, and record type and the map for the
        /// fish kinds. Affected table is enabled for Massage, Email, Export and the fish kinds.
        /// Massage kind is enabled only for Massage.
        /// </summary>
        private void setAbilities()
        {
            BulkOpStepKind kind = (BulkOpStepKind)eKind.SelectedIndex;

            MassageKind massKind = (MassageKind)eMassageKind.SelectedIndex;

            bool canRead = kind == BulkOpStepKind.Mailmerge || kind == BulkOpStepKind.Email;
            bool canWrite = kind == BulkOpStepKind.Mailmerge || kind == BulkOpStepKind.Export;

            bool canMassage = kind == BulkOpStepKind.Massage || kind == BulkOpStepKind.Email;
            bool canMapFish = kind == BulkOpStepKind.CreateFish || kind == BulkOpStepKind.DeleteFish
                 || kind == BulkOpStepKind.ModifyFish;
            bool isTruncating = kind == BulkOpStepKind.Massage;

            bool intermedNeeded = canMassage || canMapFish || kind == BulkOpStepKind.Export;

            eReadFile.Enabled = eBrowse1.Enabled = canRead;
            eWriteFile.Enabled = eBrowse2.Enabled = canWrite;

            eAffectedColumn.Enabled = canMassage;
            eAffectedTable.Enabled = intermedNeeded;

            eRecordType.Enabled = canMapFish;
            eMapBox.Enabled = canMapFish;

            eMassageKind.Enabled = isTruncating;

            // Both argument inputs are reset here. They are enabled again only for Massage with
            // Truncate (character count) or for Export (format chosen from a fixed list, with
            // typing disabled).
            eStringArg1.Enabled = eIntArg1.Enabled = false;
            eStringArg1Label.Text = eIntArg1Label.Text = "";
            eStringArg1.Properties.TextEditStyle =
                 DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            eStringArg1.Properties.Items.Clear();

            if ( kind == BulkOpStepKind.Massage && massKind == MassageKind.Truncate )
            {
                eIntArg1Label.Text = "Characters";
                eIntArg1.Enabled = true;
            }

            if ( kind == BulkOpStepKind.Export )
            {
                eStringArg1Label.Text = "Format";
                eStringArg1.Enabled = true;
                eStringArg1.Properties.Items.Add( "txt" );
                eStringArg1.Properties.Items.Add( "xml" );
                eStringArg1.Properties.Items.Add( "ms-xml" );
                eStringArg1.Properties.TextEditStyle =
                     DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            }
        }

        private void eOK_Click( object sender, EventArgs e )
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void eBrowse1_Click( object sender, EventArgs e )
        {
            using ( System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog() )
            {
                if ( openFileDialog.ShowDialog( this ) != System.Windows.Forms.DialogResult.OK )
                {
                    return;
                }

                eReadFile.Text = openFileDialog.FileName;
            }
        }

        private void eBrowse2_Click( object sender, EventArgs e )
        {
            using ( System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog() )
            {
                if ( saveFileDialog.ShowDialog( this ) != System.Windows.Forms.DialogResult.OK )
                {
                    return;
                }

                eWriteFile.Text = saveFileDialog.FileName;
            }
        }

        private void eRecordType_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( changedInCode )
                return;

            // Keeps the current non-blank mappings without guessing, so unmapped columns come back
            // with blank destinations and the destination choices follow the new type.
            mapToScreen( screenToMap(), false );
        }

        private void eAffectedTable_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( changedInCode )
                return;

            populateColumnChoices();
            // A table change discards the current mappings and rebuilds them from the new table
            // with guessed destination names.
            mapToScreen( null, true );
        }
    }
}
