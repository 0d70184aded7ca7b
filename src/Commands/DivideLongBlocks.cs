/*
 * Splits selected busbar blocks that are longer than Constants.MaxLengthOfBusbar. Command is
 * reached from the ribbon button or the typed command. It locks the document, takes a selection
 * and passes each id to TryDivide inside one shared transaction, which is committed at the end.
 * TryDivide sets a block to the maximum length and puts the remainder into a moved copy. It then
 * repeats on that copy until a piece passes the length check or cannot be measured.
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
	// КОМАНДА ЛЕНТЫ: "РАЗДЕЛИТЬ ПО 3 МЕТРА"
	// ==========================================
	class DivideLongBlocks
	{
		private static DivideLongBlocks _instance;
		public static DivideLongBlocks Instance
		{
			get
			{
				if (_instance == null)
					_instance = new DivideLongBlocks();
				return _instance;
			}
		}

		private DivideLongBlocks() { }

		// Привязка к кнопке на ленте
		public ICommand DivideLongBlocksCommand
		{
			get
			{
				return new DelegateCommand(obj => Command());
			}
		}

		// Привязка к вводу текста в командную строку
		[CommandMethod("SYNONIXDivideLongBlocks")]
		public void Command()
		{
			Document doc = ACApp.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			using (doc.LockDocument())
			{
				PromptEntityOptions peo = new PromptEntityOptions("\nВыберите детали для проверки: ");
				PromptSelectionResult psr = ed.GetSelection();
				if (psr.Status != PromptStatus.OK)
				{
					ed.WriteMessage("\nНичего не выбрано!");
					return;
				}

				List<ObjectId> listObjectId = psr.Value.GetObjectIds().ToList();
				using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
				{
					// Ids for which TryGetBlock returns null, or whose blocks already pass the
					// length check, are left unchanged by TryDivide.
					foreach (ObjectId objectId in listObjectId)
					{
						TryDivide(objectId, tr);
					}
					tr.Commit();
				}
			}
		}

		private void TryDivide(ObjectId objectId, Transaction tr)
		{
			AcadBlockWithConn block = AcadBlockWithConn.TryGetBlock(tr, objectId, true);
			if (block == null) return;
			if (block.IsRightLengthOfBusbar()) return;

			double l1 = block.GetLengthOfBusbar();
			double offset = block.GetDisplacementOfBusbar();
			// A NaN from either getter leaves the block as it is and ends the recursion.
			if (double.IsNaN(l1) || double.IsNaN(offset)) return;
			// With a maximum of 3000, l1 = 7000 and offset = 7000, length is 0. The copy is moved
			// by 3000, the original is set to 3000 and the copy to 7000 - 3000 + 0 = 4000.
			double length = l1 - offset;

			// The copy is made while the original still has length l1; the shift is the maximum
			// minus the computed length.
			ObjectId newObjectId = block.CreateNewCopyOfBusbarAndMove(tr, Constants.MaxLengthOfBusbar - length);
			AcadBlockWithConn newBlock = AcadBlockWithConn.TryGetBlock(tr, newObjectId, true);

			block.SetLength(tr, Constants.MaxLengthOfBusbar);
			newBlock.SetLength(tr, l1 - Constants.MaxLengthOfBusbar + length);

			// The copy is passed back through TryDivide, so a remainder still longer than the
			// maximum is split again in the next call.
			if (newObjectId != ObjectId.Null)
			{
				TryDivide(newObjectId, tr);
			}
		}

		// Создание кнопки в UI
		public static RibbonButton GetButton()
		{
			RibbonButton button = new RibbonButton();
			button.Id = "_SYNONIXDivideLongBusbars";
			button.Name = "Деление лотков по 3 метра";
			button.Orientation = Orientation.Vertical;
			button.Size = RibbonItemSize.Large;
			button.Text = "Разделить\nпо 3 метра";
			button.ShowText = true;
			button.LargeImage = Resources.DivideIcon.GetBitmapSource();
			button.ShowImage = true;
			button.CommandHandler = Commands.DivideLongBlocks.Instance.DivideLongBlocksCommand;

			return button;
		}
	}
}
