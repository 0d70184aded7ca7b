/*
 * Runs an assembly check on the user's selected objects, from either a ribbon button or the typed
 * command SoldeVanCheckerConnectionBlock. Both entry points end in Command. It takes a selection,
 * locks the active document and passes every selected ObjectId to CheckerManager.Check inside one
 * transaction, which is then committed. The ribbon button reaches Command through the single,
 * lazily created instance.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SoldeVan.Extension;
using SoldeVan.Model;
using SoldeVan.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ACApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace SoldeVan.Commands
{
	// ==========================================
	// КОМАНДА ЛЕНТЫ: "ПРОВЕРКА СБОРОК"
	// ==========================================
	class CheckerConnectionBlock
	{
		/// <summary>
		/// Created on the first read of Instance; the private constructor leaves Instance as the
		/// only way to get an object.
		/// </summary>
		private static CheckerConnectionBlock _instance;
		public static CheckerConnectionBlock Instance
		{
			get
			{
				if (_instance == null)
					_instance = new CheckerConnectionBlock();
				return _instance;
			}
		}

		private CheckerConnectionBlock() { }

		// Привязка к кнопке на ленте
		public ICommand CheckerConnectionBlockCommand
		{
			get
			{
				// Each read builds a new command object; the click parameter is ignored and
				// Command works on the active document.
				return new DelegateCommand(obj => Command());
			}
		}

		// Привязка к вводу текста в командную строку
		[CommandMethod("SoldeVanCheckerConnectionBlock")]
		public void Command()
		{
			Document doc = ACApp.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			PromptEntityOptions peo = new PromptEntityOptions("\nВыберите детали для проверки: ");
			PromptSelectionResult psr = ed.GetSelection();
			// A cancelled or failed selection ends the command before the document is locked or a
			// transaction is started.
			if (psr.Status != PromptStatus.OK)
			{
				ed.WriteMessage("\nНичего не выбрано!");
				return;
			}

			using (doc.LockDocument())
			{
				List<ObjectId> listObjectId = psr.Value.GetObjectIds().ToList();
				using (Transaction tr = doc.TransactionManager.StartTransaction())
				{
					// All checks share one transaction, so their changes are kept only when Commit
					// is reached.
					CheckerManager.Check(tr, listObjectId);
					tr.Commit();
				}
			}
		}

		// Создание кнопки в UI
		public static RibbonButton GetButton()
		{
			RibbonButton button = new RibbonButton();
			button.Id = "_SYNONIXSpec";
			button.Name = "Проверить сборки";
			button.Orientation = Orientation.Vertical;
			button.Size = RibbonItemSize.Large;
			button.Text = "Проверить\nсборки";
			button.ShowText = true;
			button.LargeImage = Resources.CheckBlock.GetBitmapSource();
			button.ShowImage = true;
			// The button runs the same Command as the typed command.
			button.CommandHandler = Commands.CheckerConnectionBlock.Instance.CheckerConnectionBlockCommand;

			return button;
		}
	}
}
