using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.UI;
using System.Reflection;
using System.Windows.Forms;

namespace SAUVEGARDE
{
	public class SauvegardeManager
	{

		/////////////////////Variables Globales
		//Elements lineType, FRT et TextStyle le changement de variable peut se faire dans le calculateur

		public GraphicsStyle lineType;
		public ElementId FRT;
		public ElementId textStyle;

		////////////////////// GETTER AND SETTER
		public string projectName { get { return this.ProjectName; } set { ProjectName = value; } }
		/// <summary>
		/// The setter ignores the value, so this flag is only set inside the constructor.
		/// </summary>
		public bool addonSaveFileExists { get { return AddonSaveFileExists; } set {; } }

		public bool savingEnabled { get { return SavingEnabled; } set {; } }



		//Variables du save manager
		public string currentAddin = "FP";
		private bool AddonSaveFileExists;
		private bool SavingEnabled;
		private string debugPath_ = "";


		//Chemin vers le fichier global de definition des path vers les sauvegardes
		private string globalParamPath = "";
		//Chemin vers le dossier de l'addin
		private string globalParamFolder = "";
		private string ProjectName = "";						//Nom du projet (Permet de determiner le parametre a lire);
		private Dictionary<string, string> loaderGlobal;		//Variable qui lie un addon  a son chemin de sauvegarde
		public string prefixeFP = "";
		//chemin vers lequel on enregistre notre sauvegarde
		private string addinParamPath = "";

		private Dictionary<string, List<string>> addonLoader = new Dictionary<string, List<string>>();
		private char separateur = '\\';
		private Autodesk.Revit.DB.Document doc;

		public SauvegardeManager(Document udoc)
		{
			doc = udoc;
			projectName = doc.ProjectInformation.Name;
			// An unnamed project is stored under the key "null", so projectName is never empty
			// when it is used as a key.
			if (projectName == null || projectName == "")
			{
				projectName = "null";
			}

			//cherche le folder de loader global
			var dataArray = Assembly.GetExecutingAssembly().Location.Split(separateur);
			// The last path segment (the assembly file name) is blanked and the loop stops before
			// it, so the folder keeps its trailing separator, e.g. "C:\Addins\FP\x.dll" gives
			// "C:\Addins\FP\".
			dataArray[dataArray.Length - 1] = "";
			for (int i = 0; i < dataArray.Length - 1; i++)
			{
				globalParamFolder += dataArray[i] + separateur;
			}



			Autodesk.Revit.UI.TaskDialog test = new Autodesk.Revit.UI.TaskDialog("E&A");

			globalParamPath = globalParamFolder + "sauvegarde.txt";
			if (!File.Exists(globalParamPath))
			{
				// The handle from File.Create is closed at once so that ReadAllLines and
				// WriteAllLines can open the file afterwards.
				File.Create(globalParamPath).Close();
			}

			// openParametrageGlobal sets addinParamPath on success, so it must run before
			// loadAddonSave, which reads that path.
			if (openParametrageGlobal())
			{
				AddonSaveFileExists = true;
				loadAddonSave();
				readSauvegarde();
			}
			else
			{
				AddonSaveFileExists = false;
				addinParamPath = globalParamFolder + "FP_param.txt";
				if (!File.Exists(addinParamPath))
				{
					File.Create(addinParamPath).Close();
				}
			}


		}

		//Premiere fonction : Lit le fichier sauvegarde.txt et retourne True si le fichier de sauvegarde de l'addin existe
		private bool openParametrageGlobal()
		{
			loaderGlobal = new Dictionary<string, string>();
			var lines = File.ReadAllLines(globalParamPath);
			foreach (string line in lines)
			{

				if (line != "" && line != string.Empty)
				{
					var split = line.Split(',');

					// Each index line is "addin,path". A line without a comma throws at split[1],
					// and a repeated addin key throws at Add.
					loaderGlobal.Add(split[0], split[1]);
				}

			}
			if (loaderGlobal.ContainsKey(currentAddin))
			{
				if (File.Exists(loaderGlobal[currentAddin]))
				{
					this.addinParamPath = this.loaderGlobal[currentAddin];
					return true;
				}
			}
			return false;
		}


		//Cree la variable locale addonloader qui permet de retrouver les chemins des fichiers de save du plug in

		internal void loadAddonSave()
		{
			addonLoader = new Dictionary<string, List<string>>();

			var lines = File.ReadAllLines(addinParamPath);
			foreach (string line in lines)
			{
				// Each save line is the project name followed by fields separated by '\\': line
				// style, filled region type, text style, prefix. The first field becomes the key,
				// so two lines for one project make Add throw.
				var data = line.Split(separateur);
				List<string> currentRow = new List<string>();
				bool firstNode = true;
				string firstNodeString = "";

				foreach (string node in data)
				{
					if (firstNode)
					{
						firstNodeString = node;
						addonLoader.Add(firstNodeString, new List<string>());
						firstNode = false;

					}
					else
					{
						addonLoader[firstNodeString].Add(node);
					}
				}

			}



		}

		//Lis la sauvegarde avec les elements lie au projet, sinon prend le premier
		internal void readSauvegarde()
		{


			if (addonLoader.Count > 0)
			{
				string projectToUse = "";
				if (projectName != null)
				{
					if (addonLoader.ContainsKey(projectName))
					{
						projectToUse = projectName;
					}
					else
					{
						// With no entry for this project, the settings of whichever key the
						// dictionary yields first are applied.
						projectToUse = addonLoader.Keys.First();
					}
				}
				if (projectName == null)
				{
					projectToUse = addonLoader.Keys.First();
				}

				//Message
				var e = "";
				foreach (string listResult in addonLoader[projectToUse])
				{
					e += "\n-" + listResult;
				}
				//Creation element
				try
				{
					// Each lookup sits in its own try so that an element missing from this
					// document only clears that one setting.
					this.lineType =  (GraphicsStyle)this.doc.GetElement(addonLoader[projectToUse][0]);
				}
				catch
				{
					this.lineType = null;
				}
				try
				{
					this.FRT = this.doc.GetElement(addonLoader[projectToUse][1]).Id;
				}
				catch
				{
					this.FRT =  null;
				}
				try
				{
					this.textStyle = this.doc.GetElement(addonLoader[projectToUse][2]).Id;
				}
				catch
				{
					this.textStyle = null;
				}
				try
				{
					this.prefixeFP = addonLoader[projectToUse][3];
				}
				catch
				{
					this.prefixeFP = "hsp: ";
				}

			}
			else
			{
				this.lineType = null;
				this.FRT = null;
				this.textStyle = null;
				this.prefixeFP = "hsp: ";

			}
		}

		//parametre la sauvegarde en fonction du projet sur lequel on se trouve. Si le Projet n'a pas de sauvegarde, on rajoute une ligne suplementaire
		//out result permet de savoir si on ecrase le fichier ou que l'on rajoute une ligne de plus
		internal bool writeSauvegarde(out int result)
		{
			//Table pour l'affectation
			List<string> resultAffectation = new List<string>();
			// This order must match indices 0 to 3 in readSauvegarde. lineType, FRT and textStyle
			// must be set, or this line or the next two throw.
			resultAffectation.Add(this.lineType.UniqueId);
			resultAffectation.Add(this.doc.GetElement(this.FRT).UniqueId);
			resultAffectation.Add(this.doc.GetElement(this.textStyle).UniqueId);
			resultAffectation.Add(this.prefixeFP);

			// result is 1 when an existing project line is overwritten and 0 when a new line is
			// added.
			result = 0;
			if (addonLoader.Count > 0)//verifie sii fichier a des elements
			{
				if (addonLoader.Keys.Contains(projectName))  //Verifie si le projet actuel a deja rentre un element
				{
					// The whole row is replaced, so fields stored earlier for this project are not
					// merged.
					addonLoader[projectName] = resultAffectation;
					result = 1;

				}
				else
				{
					addonLoader.Add(projectName, resultAffectation);


				}
			}
			else
			{
				addonLoader.Add(projectName, resultAffectation);

			}
			return true;
		}

		//Ecrit la variable globale addonloader dans le fichier affecte addinparampath

		internal void saveAddonFile()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, List<string>> guidPair in this.addonLoader)
			{

				string line = guidPair.Key;
				foreach (string item in guidPair.Value)
				{
					line += separateur + item;
				}
				lines.Add(line);
			}
			File.WriteAllLines(this.addinParamPath, lines);
		}

		//Ecrit la variable locale loader global dans le fichier affecte globalParamPath
		internal void saveParametrageFile()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> sheetPair in this.loaderGlobal)
			{
				// The current addin's old entry is dropped and written back last with the current
				// addinParamPath, so the index always ends with exactly one line for it.
				if (sheetPair.Key != this.currentAddin)
				{
					string line = sheetPair.Key + ',' + sheetPair.Value;
					lines.Add(line);
				}
			}
			lines.Add(this.currentAddin + ',' + this.addinParamPath);

			File.WriteAllLines(this.globalParamPath, lines);
		}


		//Fonction pour manipuler les elements

		private string ParamToString(Parameter p)
		{
			if (null == p) return "";
			return p.Definition.Name;
		}

		internal Parameter TrouveParametre(Document documentLie, BuiltInCategory catObjet, string nomParam, bool matchExact = false)
		{
			IEnumerable<Element> ListeId = new FilteredElementCollector(documentLie)
				.OfCategory(catObjet);

			if (ListeId.Count() < 1)
			{
				return null;
			}
			foreach (Autodesk.Revit.DB.Element element in ListeId)
			{

				if (element != null)
				{

					foreach (Parameter p in element.Parameters)
					{
						// The name comparison ignores case. The first matching parameter on the
						// first element of the category is returned.
						if (matchExact == true && p.Definition.Name.ToUpper() == nomParam.ToUpper())
						{
							return p;
						}
						else
						if (matchExact == false && p.Definition.Name.ToUpper().Contains(nomParam.ToUpper()))
						{
							return p;
						}


					}

				}

			}

			return null;
		}


		////////////////////////////////////////////////////////////////////code du forms

		////////////////////////////ONSAVEASCLICK
		public bool onSaveAsClick()
		{
			// A name without a .txt extension reopens the dialog. Cancel leaves the loop and
			// returns false.
			while (true)
			{
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();
				saveFileDialog1.Filter = "txt files(*.txt)|*.txt";
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					if (Path.GetExtension(saveFileDialog1.FileName) != ".txt")
					{
						continue;
					}
					if (!File.Exists(saveFileDialog1.FileName))
					{
						File.Create(saveFileDialog1.FileName).Close();
					}
					this.addinParamPath = saveFileDialog1.FileName;

					// The index is rewritten before the settings, so it already points to the
					// newly chosen file.
					saveParametrageFile();

					SavingEnabled = true;
					int i;
					this.writeSauvegarde(out i);
					this.saveAddonFile();

					return true;
				}

				break;
			}
			return false;
		}


		////////////////////////////ONSAVECLICK
		public bool onSaveClick()
		{
			if (!File.Exists(this.addinParamPath) || System.IO.Path.GetExtension(this.addinParamPath) != ".txt")
			{
				return false;
			}

			saveParametrageFile();
			int i;
			this.writeSauvegarde(out i);
			this.saveAddonFile();

			return true;
		}

		//////////////////////////////// ONLOADCLICK
		public bool onLoadClick()
		{
			while (true)
			{
				OpenFileDialog fileContent = new OpenFileDialog();
				fileContent.Filter = "txt files(*.txt)|*.txt";
				if (fileContent.ShowDialog() == DialogResult.OK)
				{
					// A missing file or a wrong extension reopens the dialog rather than failing.
					if (!File.Exists(fileContent.FileName) || Path.GetExtension(fileContent.FileName) != ".txt")
					{
						continue;
					}
					this.addinParamPath = fileContent.FileName;

					// The settings are reread from the chosen file, replacing the values in memory
					// for this project.
					loadAddonSave();
					readSauvegarde();

					this.SavingEnabled = true;
					return true;


				}
				break;
			}
			return false;
		}


	}
}
