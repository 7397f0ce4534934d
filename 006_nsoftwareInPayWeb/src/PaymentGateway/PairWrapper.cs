/*
 * Adds no members; its constructor passes both arguments, in order, to FtpConnection.
 */
using System;
using PaymentGateway;

namespace PaymentGateway
{
    class PairWrapper : FtpConnection
    {
        public PairWrapper(Object first, Object second) : base(first, second)
        {
        }
    }
}
