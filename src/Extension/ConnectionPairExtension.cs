/*
 * Decides whether two connections form the pair a ConnectingPair describes, trying both orders of
 * the two connections against the pair's first and second entries. For an order to match, the
 * connection type names must match and each ConnectionInfo.IsSuitable attribute check must pass.
 * After that, IsAgrredConnection rules on the kinds of point involved.
 */
using SoldeVan.Model;
using SoldeVan.Model.Connections;

namespace SoldeVan.Extension
{
    static class ConnectionPairExtension
    {
        public static bool IsSuitable(this ConnectingPair connectionPair, Connection firstConnection, Connection secondConnection)
        {

            if (connectionPair.FirstConnection.Name == firstConnection.ConnectionType &&
                connectionPair.SecondConnection.Name == secondConnection.ConnectionType)
            {
                if (connectionPair.FirstConnection.IsSuitable(firstConnection) &&
                    connectionPair.SecondConnection.IsSuitable(secondConnection))
                {
                    // Once the direct order matches by name and attributes, this result is final,
                    // even when it is false. The reversed order below is tried only when the
                    // direct order fails before this point.
                    return IsAgrredConnection(firstConnection, secondConnection);
                }
            }
            if (connectionPair.FirstConnection.Name == secondConnection.ConnectionType &&
                connectionPair.SecondConnection.Name == firstConnection.ConnectionType)
            {
                if (connectionPair.FirstConnection.IsSuitable(secondConnection) &&
                    connectionPair.SecondConnection.IsSuitable(firstConnection))
                {
                    // The arguments keep their original order here, which is harmless because
                    // IsAgrredConnection treats both sides alike.
                    return IsAgrredConnection(firstConnection, secondConnection);
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts AnyPoint on either side, a start with an end in either order, or two lines.
        /// Every other combination is refused, for example two start points or a line with a point.
        /// </summary>
        private static bool IsAgrredConnection(Connection first,Connection second)
        {
            if (first.TypeOfConnection == TypeOfConnection.AnyPoint)
                return true;
            if (second.TypeOfConnection == TypeOfConnection.AnyPoint)
                return true;
            if (first.TypeOfConnection==TypeOfConnection.StartPoint &&
                second.TypeOfConnection == TypeOfConnection.EndPoint)
                return true;
            if (first.TypeOfConnection == TypeOfConnection.EndPoint &&
                second.TypeOfConnection == TypeOfConnection.StartPoint)
                return true;
            if (first.TypeOfConnection == TypeOfConnection.Line &&
                second.TypeOfConnection == TypeOfConnection.Line)
                return true;
            return false;
        }
        
    }
}
