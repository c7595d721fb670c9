namespace Alrivio.Forms
{
	public delegate void NutGroupItemEventHandler(NutGroup sender,NutGroupItem item);

	/// <summary>
	/// raised when a band being dragged is released
	/// </summary>
	/// <param name="caller"></param>
	/// <param name="slidex">x-slide coordinate where the horizontal line of the band being dragged resides on termination</param>
	/// <param name="slidey">y-slide coordinate, the vertical line of the band being dragged</param>
	public delegate void TranslateEventHandler (BandController caller, int slidex, int slidey);

	/// <summary>
	/// Raised while a band is edited; gridline is passed along with the x and y position.
	/// </summary>
	public delegate void BandEditEventHandler(BandEditPanel caller, int gridline, int x, int y);

	/// <summary>
	/// The bool return lets the handler report a result to the code raising the event.
	/// </summary>
	public delegate bool UsedNutEventHandler(object sender, NutBase.UsedNut usedNut);
}
