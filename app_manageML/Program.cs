/*
 * Starts the Windows Forms application. It applies visual styles and text rendering before any
 * window exists, records the current directory as the shared working folder, prepares the
 * measure-data export folder, and then runs the main form until it closes.
 */
using app_manageML.controlContext;
using app_manageML.dataAndGUI;
using AppProperties_Lib;
using DataSerializeMy_Lib;
using EmailUtilsMy;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using System;
using System.IO;
using System.Windows.Forms;
using app_manageML.utils;
using storageUtils;
using SecurityLib_AES;

namespace app_manageML
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Stored before the export folder is prepared and the form is built, so code that
            // reads the shared working folder sees this directory.
            FileUtilsContext.CurrentWorkingFolder = Directory.GetCurrentDirectory();
            FileUtilsLib.prepareMeasureDataMeasuresExport_NEW();
            Application.Run(new Form1());
        }
    }
}
