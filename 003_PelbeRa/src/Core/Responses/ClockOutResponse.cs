/*
 * Wraps the State produced by a clock-out, passed to the constructor.
 */
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public sealed class ClockOutResponse : BaseResponse
    {
        public State State;

        public ClockOutResponse(State state)
        {
            State = state;
        }
    }
}
