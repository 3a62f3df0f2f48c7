/*
 * Loads a keynote table or an assembly code table into an open Revit document from a file on disk,
 * and builds four data file paths under the user's Documents folder. Both loaders follow the same
 * order: check that the file exists, turn the path into a Revit model path, start a transaction,
 * make an absolute local resource reference, call the table's LoadFrom, report the status in a
 * message box, then commit. If an exception is thrown, the transaction is rolled back instead.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;

using static ObvoLia.CodeTrackerUtils;

using Path = System.IO.Path;
using File = System.IO.File;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObvoLia
{
    internal class KeynoteTableLoader
    {
        public static void LoadKeynoteTableFromFile(Autodesk.Revit.DB.Document doc, string filePath)
        {
            // A missing file shows a looked-up message followed by the path, and the method
            // returns before any transaction is created.
            if (!File.Exists(filePath))
            {
                MessageBox.Show(StringLookup.crr(225536) + filePath);
                return;
            }

            string fileName = Path.GetFileName(filePath);
            // CreateLocalResource takes a ModelPath, not a plain string, so the user-visible path
            // is converted first.
            var modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);

            using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, StringLookup.crr(175566) + fileName + StringLookup.crr(225565)))
            {
                // LoadFrom changes the document, so it has to run while this transaction is
                // started.
                trans.Start();
                try
                {
                    // PathType.Absolute makes the reference keep the full path given by the
                    // caller.
                    ExternalResourceReference resourceRef = ExternalResourceReference.CreateLocalResource(doc, ExternalResourceTypes.BuiltInExternalResourceTypes.KeynoteTable, modelPath, PathType.Absolute);
                    KeyBasedTreeEntriesLoadResults loadResults = new KeyBasedTreeEntriesLoadResults();

                    KeynoteTable table = KeynoteTable.GetKeynoteTable(doc);
                    var status = table.LoadFrom(resourceRef, loadResults);
                    // Both success and any other status only show a message; neither branch
                    // returns, so control still reaches the commit.
                    if (status == ExternalResourceLoadStatus.Success) MessageBox.Show(fileName + StringLookup.crr(225577));
                    else MessageBox.Show(fileName + StringLookup.crr(227016));
                    
                }
                catch (Exception ex)
                {
                    // After the rollback, the early return skips Commit, and the using block then
                    // disposes the transaction.
                    trans.RollBack();
                    MessageBox.Show(ex.Message);
                    return;
                }
                // Reached only when no exception was thrown, whatever load status was reported.
                trans.Commit();
            }
        }

        // AssemblyCodeTable

        public static void LoadAssemblyCodeTableFromFile(Autodesk.Revit.DB.Document doc, string filePath)
        {
            // Same guard as the keynote loader, with the same looked-up message.
            if (!File.Exists(filePath))
            {
                MessageBox.Show(StringLookup.crr(225536) + filePath);
                return;
            }

            Autodesk.Revit.DB.ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);
            string fileName = Path.GetFileName(filePath);

            using (Transaction trans = new Transaction(doc, StringLookup.crr(175566) + fileName + StringLookup.crr(227030)))
            {
                trans.Start();
                try
                {
                    // The steps match the keynote loader, but this uses the assembly code resource
                    // type and the document's AssemblyCodeTable.
                    ExternalResourceReference resourceRef = ExternalResourceReference.CreateLocalResource(doc, ExternalResourceTypes.BuiltInExternalResourceTypes.AssemblyCodeTable, modelPath, PathType.Absolute);
                    KeyBasedTreeEntriesLoadResults loadResults = new KeyBasedTreeEntriesLoadResults();
                    AssemblyCodeTable table = AssemblyCodeTable.GetAssemblyCodeTable(doc);
                    var status = table.LoadFrom(resourceRef, loadResults);

                    if (status == ExternalResourceLoadStatus.Success) MessageBox.Show(fileName + StringLookup.crr(227065));
                    else MessageBox.Show(fileName + StringLookup.crr(226972));
                }
                catch (Exception ex)
                {
                    trans.RollBack();
                    MessageBox.Show(ex.Message);
                    return;
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// The path is Documents, then AppFolder from the statically imported CodeTrackerUtils,
        /// then the Revit build version, then a looked-up file name. The four path methods differ
        /// only in that lookup key, and none of them checks that the file exists.
        /// </summary>
        public static string GetDataFilePathOne()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolder, CodeTrackerStorageEx.RevitBuildVersion, StringLookup.crr(227006));
        }
        public static string GetDataFilePathTwo()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolder, CodeTrackerStorageEx.RevitBuildVersion, StringLookup.crr(226886));
        }

        public static string GetDataFilePathThree()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolder, CodeTrackerStorageEx.RevitBuildVersion, StringLookup.crr(226926));
        }
        public static string GetDataFilePathFour()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppFolder, CodeTrackerStorageEx.RevitBuildVersion, StringLookup.crr(226831));
        }
    }
}
