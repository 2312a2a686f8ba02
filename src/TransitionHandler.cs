/// <summary>
/// Called when the galaxy view moves between the two view levels it was registered for; the pair
/// is given at registration.
/// </summary>
public delegate void TransitionHandler();
