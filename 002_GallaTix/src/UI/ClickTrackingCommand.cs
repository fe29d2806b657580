/*
 * Records a click or conversion through the injected IClickRegistrator and replies with a short
 * status text. ClickRegistrationType chooses which registrator method runs and which CommandData
 * fields it receives. The reply reports the registration request's Mode and whether the result was
 * Valid.
 */
namespace GallaTix.UI
{
    using System;
    
    using GallaTix.Common;
    using GallaTix.Configuration;
    using GallaTix.Domain;
    using GallaTix.Extensions.Internal;

    public class ClickTrackingCommand : BaseHttpHandlerCommand
    {
        private readonly IClickRegistrator _clickRegistrator;

        public ClickTrackingCommand(IClickRegistrator clickRegistrator)
        {
            this._clickRegistrator = clickRegistrator;
        }

        public string CommandType { get; private set; }

        public override HttpCommandResult Execute(CommandData commandData)
        {
            base.Execute(commandData);
            var retVal = new HttpCommandResult();
            
            ClickTrackingResult ctr = null;
            // Hit and best-bet clicks pass the position in the result list, page loads leave it
            // out, and conversions send only the url and session id; any other type throws
            // ArgumentOutOfRangeException.
            switch (commandData.ClickRegistrationType)
            {
                case ClickRegistrationTypes.Hit:
                    ctr = this._clickRegistrator.RegisterClick(commandData.HitUrl, commandData.PositionInSearchResult, commandData.ResponseId, commandData.SessionId);
                    break;
                case ClickRegistrationTypes.BestBet:
                    ctr = this._clickRegistrator.RegisterBestBetClick(commandData.HitUrl, commandData.PositionInSearchResult, commandData.ResponseId, commandData.SessionId);
                    break;
                case ClickRegistrationTypes.PageLoad:
                    ctr = this._clickRegistrator.RegisterNoneInteractiveClick(commandData.HitUrl, commandData.ResponseId, commandData.SessionId);
                    break;
                case ClickRegistrationTypes.Conversion:
                    ctr = this._clickRegistrator.RegisterConversion(commandData.HitUrl, commandData.SessionId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Formatted as the mode, a colon and a space, then the Valid value.
            retVal.StringData = string.Format("{0}: {1}", ctr.Request.Mode, ctr.Valid);
                
            return retVal;
        }

        public override bool CanExecuteCommand(CommandTypes command)
        {
            return command == CommandTypes.ClickRegistration;
        }
    }
}
