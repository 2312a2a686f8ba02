/*
 * Binds a navigation pill to a hero and its index, and on the callback hands itself to the
 * selection delegate given at bind time. Unbind clears both, so later callbacks do nothing.
 */
using UnityEngine;

namespace Cyrotor.Gui
{
	public class AcademyHeroNavigationPill : GuiBehaviour
	{
		public delegate void SelectionDelegate(AcademyHeroNavigationPill pill);

		public AgeControlToggle Toggle;

		private SelectionDelegate selectionDelegate;

		public int PillIndex
		{
			get;
			private set;
		}

		public Hero Hero
		{
			get;
			private set;
		}

		public void Unbind()
		{
			this.selectionDelegate = null;
			this.Hero = null;
		}

		public void Bind(Hero hero, SelectionDelegate selectionDelegate, int index)
		{
			this.PillIndex = index;
			this.selectionDelegate = selectionDelegate;
			this.Bind(hero);
		}

		/// <summary>
		/// Binding the hero alone keeps the earlier delegate and index.
		/// </summary>
		public void Bind(Hero hero)
		{
			this.Hero = hero;
		}

		private void OnCb(GameObject obj = null)
		{
			if (this.selectionDelegate != null)
			{
				this.selectionDelegate(this);
			}
		}
	}
}
