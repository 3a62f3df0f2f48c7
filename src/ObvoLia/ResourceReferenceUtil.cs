/*
 * Loads a keynote file or an assembly-code file from disk into the matching key-based table of a
 * Revit document, and reports the outcome in message boxes. Both methods take the same path: check
 * that the file exists, convert the user path to a model path, open a named transaction, create an
 * absolute local external resource reference, and call LoadFrom on the document's table. An
 * exception rolls the transaction back and shows its message. Otherwise the transaction is
 * committed, even when LoadFrom returns a status other than success.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ObvoLia
{
    internal class ResourceReferenceUtil
    {

        public static void LoadKeynoteFile(Document doc,string filePath)
        {

            // A missing file returns before any transaction is opened, so the document is left
            // untouched.
            if (!File.Exists(filePath))
            {
                MessageBox.Show("Cant find " + filePath);
                return;
            }

            string fileName = Path.GetFileName(filePath);

            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);

            using Transaction txn = new Transaction(doc, "Set " + fileName + " as Keynote");

            // Loading the table changes the document, so it has to happen inside a started
            // transaction.
            txn.Start();



            try
            {

                ExternalResourceReference extRef = ExternalResourceReference.CreateLocalResource
                (doc, ExternalResourceTypes.BuiltInExternalResourceTypes.KeynoteTable, modelPath, PathType.Absolute);

                KeyBasedTreeEntriesLoadResults loadResults = new KeyBasedTreeEntriesLoadResults();

                // Only the Success status counts as loaded; any other status shows a failure
                // message but still reaches Commit below.
                if (KeynoteTable.GetKeynoteTable(doc).LoadFrom(extRef, loadResults) == ExternalResourceLoadStatus.Success)
                {
                    MessageBox.Show(fileName + " loaded successfully as Keynote.");
                }
                else
                {
                    MessageBox.Show(fileName + " failed to loaded as Keynote.");
                }

            }

            catch (Exception ex)
            {
                // Rolling back undoes any partial change before the early return, so Commit is
                // skipped.
                txn.RollBack();
                MessageBox.Show(ex.Message);
                return;
            }
            txn.Commit();


            return;
        }

        public static void LoadAssemblyCodeFile(Document doc, string filePath)
        {

            if (!File.Exists(filePath))
            {
                MessageBox.Show("Cant find " + filePath);
                return;
            }



            ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);

            string file = Path.GetFileName(filePath);

            using Transaction txn = new Transaction(doc, "Set " + file + " as AssemblyCode");

            txn.Start();



            try
            {

                // Same steps as LoadKeynoteFile, with the assembly-code resource type and table.
                ExternalResourceReference extRef = ExternalResourceReference.CreateLocalResource
                (doc, ExternalResourceTypes.BuiltInExternalResourceTypes.AssemblyCodeTable, modelPath, PathType.Absolute);

                KeyBasedTreeEntriesLoadResults loadResults = new KeyBasedTreeEntriesLoadResults();

                if (AssemblyCodeTable.GetAssemblyCodeTable(doc).LoadFrom(extRef, loadResults) == ExternalResourceLoadStatus.Success)
                {
                    MessageBox.Show(file + " loaded successfully as AssemblyCode");
                }
                else
                {
                    MessageBox.Show(file + " failed to loaded as AssemblyCode");
                }


            }

            catch (Exception ex)
            {
                txn.RollBack();
                MessageBox.Show(ex.Message);
                return;
            }
            txn.Commit();

            return;
        }
    }
}
