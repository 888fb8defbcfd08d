/*
 * Holds fixed names and paths shared by the installer library: two value strings under one key
 * name, and the location of a marker file in a "reconfigRITN" subfolder of the machine-wide
 * application data folder.
 */
using System;
using System.IO;

namespace confirmInstall.InstallerLib {
	public static class AppDistinct {

		public static readonly string APP_KEY = "appDistinct";

		public static readonly string APP_VAL_MANAGE = "appManage";
		public static readonly string APP_VAL_MANAGEXXX = "appManageXXX";
		
		private static readonly string CADFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		private static readonly string HABFolder = @"reconfigRITN";
		private static readonly string testFileName = "reconfigRITN.bin";

		/// <summary>
		/// The folder and the file path are built by plain concatenation with the platform
		/// separator, so testFilePath always points to a file inside the folder CADFolderDI
		/// describes.
		/// </summary>
		public static readonly DirectoryInfo CADFolderDI = new DirectoryInfo(CADFolder + Path.DirectorySeparatorChar + HABFolder);
		public static readonly string testFilePath = CADFolder + Path.DirectorySeparatorChar + HABFolder + Path.DirectorySeparatorChar + testFileName;
	}
}
