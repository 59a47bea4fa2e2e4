/*
 * Wraps the State produced by a clock-in, passed to the constructor.
 */
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public sealed class ClockInResponse : BaseResponse
    {
        public State State;

        public ClockInResponse(State state)
        {
            State = state;
        }
    }
}
