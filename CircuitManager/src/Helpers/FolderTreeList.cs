using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.ViewInfo;

namespace CircuitManager.Helpers
{
	/// <summary>
	/// A tree list that narrows each level's indent to 10 pixels through a custom view info and
	/// resource cache.
	/// </summary>
	public class FolderTreeList : TreeList
	{
		// Sobrescreve o método para criar a ViewInfo personalizada
		protected override TreeListViewInfo CreateViewInfo()
		{
			return new FolderTreeListViewInfo(this);
		}

		public class FolderTreeListViewInfo : TreeListViewInfo
		{
			public FolderTreeListViewInfo(FolderTreeList tree) : base(tree) { }

			// Método para criar o cache de recursos personalizado
			protected override ResourceInfo CreateResourceCache()
			{
				return new FolderResourceInfo();
			}

			public override void CreateResources()
			{
				base.CreateResources();

				// Aqui você faz o cast para a versão personalizada do ResourceInfo
				((FolderResourceInfo)this.RC).SetLevelWidthEx(10);
			}
		}

		internal class FolderResourceInfo : ResourceInfo
		{
			public void SetLevelWidthEx(int levelWidth)
			{
				// Expõe o método protegido que altera a largura do level
				base.SetLevelWidth(levelWidth);
			}
		}
	}
}
