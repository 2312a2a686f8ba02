// Stand-in for the framework's view: the service that switches cursors and selects cursor targets.
namespace Cyrotor.Unity.View
{
	using System;

	public interface ICursorService : Cyrotor.Unity.Framework.IService
	{
		event EventHandler<CursorChangeEventArgs> CursorChanged;

		Cursor CurrentCursor
		{
			get;
		}

		void ChangeCursor(Type cursorType, params object[] parameters);

		void Select(CursorTarget cursorTarget);

		void UnselectSilent(CursorTarget cursorTarget);

		void SelectMultiple(CursorTarget[] cursorTargets);

		void ResetCursorToNull();

		void AddKey(StaticString key);

		void RemoveKey(StaticString key);
	}
}
