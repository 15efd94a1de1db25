/*
 * Edits a row template's cell collection through a CollectionEditor subclass that is compiled from
 * source when this editor is constructed. Edit calls are then forwarded to that generated editor.
 * The source is compiled in memory against the framework design assemblies and the assembly
 * containing this class. If compilation or instantiation fails, m_ed stays null and both overrides
 * use plain UITypeEditor behaviour.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;


namespace Renvaren.Controls.Design
{
    /// <summary>
    /// A collection editor for the cells of a row template that offers the available cell types.
    /// </summary>
    internal class CellTemplateEditor: UITypeEditor
    {
        /// <summary>
        /// Holds the generated editor. Null means that compilation or instantiation failed.
        /// </summary>
        private UITypeEditor m_ed = null;

        public CellTemplateEditor()
        {
            // The generated class passes RowTemplate.CellCollection to CollectionEditor and
            // overrides CreateNewItemTypes. This gives the Add button a choice of the five listed
            // cell types.
            string code = @"using System; using Renvaren.Controls; namespace Renvaren.Controls.Design { public class CellEditor2: System.ComponentModel.Design.CollectionEditor { public CellEditor2(): base(typeof(RowTemplate.CellCollection)) { } protected override Type[] CreateNewItemTypes() { return new Type[] { typeof(TextCell), typeof(ImageCell),	typeof(LinkCell), typeof(SeparatorCell), typeof(Cell), }; } } }";

            try
            {
                Microsoft.CSharp.CSharpCodeProvider compiler = new Microsoft.CSharp.CSharpCodeProvider();

                System.CodeDom.Compiler.ICodeCompiler comp = compiler.CreateCompiler();
                System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(
                    new string[] { "System.dll", "System.Design.dll", "System.Drawing.dll", System.Reflection.Assembly.GetExecutingAssembly().Location });
                cp.IncludeDebugInformation = false;
                cp.GenerateInMemory = true;

                System.CodeDom.Compiler.CompilerResults res = comp.CompileAssemblyFromSource(cp, code);
                foreach (System.CodeDom.Compiler.CompilerError err in res.Errors)
                {
                    // Each compile error is shown in its own message box, titled with the error
                    // number, every time this editor is constructed.
                    MessageBox.Show(err.ErrorText, err.ErrorNumber);
                }
                // Any exception in this block is swallowed by the empty catch, leaving m_ed null.
                m_ed = res.CompiledAssembly.CreateInstance("Renvaren.Controls.Design.CellEditor2") as UITypeEditor;
            }
            catch
            {
            }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (m_ed != null)
            return m_ed.EditValue(context, provider, value);
            else
            return base.EditValue (context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (m_ed != null)
            return m_ed.GetEditStyle(context);
            else
            return base.GetEditStyle (context);
        }

	}
}
