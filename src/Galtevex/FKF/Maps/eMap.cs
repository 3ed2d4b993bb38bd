/*
 * Map identifiers that MapsSettings.Find looks up in the catalogue.
 */
namespace Galtevex.FKF.Maps
{
	public enum eMap
	{
		Rooftop = 0
	}
}
