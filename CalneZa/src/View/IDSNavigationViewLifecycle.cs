/*
 * Callbacks a view gets when it appears, disappears, attaches or detaches.
 */
namespace CalneZa.View
{
	public interface IDSNavigationViewLifecycle
	{
		void OnAppear();
		void OnDisappear();
		void OnAttach();
		void OnDetach();
	}
}
