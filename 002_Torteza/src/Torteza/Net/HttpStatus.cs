/*
 * Lists request states: NONE is 0, followed by OK, COMMUNICATING and the error kinds.
 */
namespace Torteza.Net
{
	public enum HttpStatus
	{
		NONE = 0,

		OK,
        COMMUNICATING,
		ERROR_ROUTE,
		ERROR_SERVER,
        ERROR_APP,
		ERROR_DAMAGE_FILE,
        ERROR_TIME_OUT
	}
}
