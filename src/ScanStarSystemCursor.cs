/*
 * Star system cursor subtype that adds no behaviour of its own.
 */
using Cyrotor;

public class ScanStarSystemCursor : StarSystemCursor
{
    public ScanStarSystemCursor()
    {
    }
}
