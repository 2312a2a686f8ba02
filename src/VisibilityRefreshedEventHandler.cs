/// <summary>
/// Handler taking the sender and arguments that carry one refreshed empire.
/// </summary>
public delegate void VisibilityRefreshedEventHandler(object sender, VisibilityRefreshedEventArgs e);
