/*
 * Dispatches a parsed request to the first registered command that reports it handles the command
 * type, then writes that command's result to the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GallaTix.Common;
using GallaTix.Extensions;

namespace GallaTix.UI
{
    public class HttpHandlerCommandFactory : IGallaTixOverridable
    {
        internal readonly List<IHttpHandlerCommand> _commands;

        public IGallaTixLogger Logger { get; set; }

        public HttpHandlerCommandFactory(IHttpHandlerCommand[] commands)
        {
            _commands = commands.ToList();
        }

        public void Execute(HttpContextWrapper context, CommandData parameters)
        {
            try
            {
                // Array order decides between several matches; with no match First throws, and the
                // error is logged and rethrown.
                var cmd = _commands.First(c => c.CanExecuteCommand(parameters.CommandType));

                var result = cmd.Execute(parameters);

                result.Output(context);
            }
            catch (Exception ex)
            {
                // Logger must be assigned before any failure, since the catch block calls it.
                Logger.Exception(ex);
                throw ex;
            }
        }       
    }
}
