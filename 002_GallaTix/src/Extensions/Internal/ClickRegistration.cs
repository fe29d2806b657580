/*
 * Turns each kind of search interaction into a ClickRegistrationRequest and hands it to the
 * injected provider, returning the provider's ClickTrackingResult unchanged. Every public method
 * fixes one ClickRegistrationTypes mode, and all of them except InitializeClickTracking build
 * their request through BuildRequest.
 */
using GallaTix.Domain;

namespace GallaTix.Extensions.Internal
{
	public class ClickRegistration : IClickRegistrator, IGallaTixOverridable
	{
		private readonly IClickRegistrationProvider clickRegistrationProvider;
		private readonly GallaTixSearchIndexConfiguration _searchIndexConfiguration;
		private readonly IUserSession userSession;

		public ClickRegistration(IClickRegistrationProvider clickRegistrationProvider, GallaTixSearchIndexConfiguration searchIndexConfiguration, IUserSession userSession)
		{
			this.clickRegistrationProvider = clickRegistrationProvider;
			_searchIndexConfiguration = searchIndexConfiguration;
			this.userSession = userSession;
		}

		/// <summary>
		/// Builds its request inline without a ResponseId, so that property keeps its type default.
		/// The URL is an empty string, not null, and the position is 0.
		/// </summary>
		public ClickTrackingResult InitializeClickTracking(string sessionId)
		{
			var request =  new ClickRegistrationRequest()
			{
				Mode = ClickRegistrationTypes.PageLoad,
				Position = 0,
				Session = sessionId,
				Url = string.Empty
			};
			return clickRegistrationProvider.RegisterClick(request);
		}

		public ClickTrackingResult RegisterClick(string url, int positionInSearchResult, int responseId, string sessionId)
		{
			return clickRegistrationProvider.RegisterClick(BuildRequest(ClickRegistrationTypes.Hit, positionInSearchResult, url, responseId, sessionId));
		}

		/// <summary>
		/// Uses the same PageLoad mode as InitializeClickTracking, but carries the page URL and the
		/// response id.
		/// </summary>
		public ClickTrackingResult RegisterNoneInteractiveClick(string url, int responseId, string sessionId)
		{
			return clickRegistrationProvider.RegisterClick(BuildRequest(ClickRegistrationTypes.PageLoad, 0, url, responseId, sessionId));
		}

		/// <summary>
		/// Same shape as RegisterClick. Only the BestBet mode tells the provider that the hit came
		/// from a best bet.
		/// </summary>
		public ClickTrackingResult RegisterBestBetClick(string url, int positionInSearchResult, int responseId, string sessionId)
		{
			return clickRegistrationProvider.RegisterClick(BuildRequest(ClickRegistrationTypes.BestBet, positionInSearchResult, url, responseId, sessionId));
		}

		/// <summary>
		/// A conversion is not tied to a search response or a result position, so both are sent as
		/// 0.
		/// </summary>
		public ClickTrackingResult RegisterConversion(string url, string sessionId)
		{
			return clickRegistrationProvider.RegisterClick(BuildRequest(ClickRegistrationTypes.Conversion, 0, url, 0, sessionId));
		}

		/// <summary>
		/// Copies the arguments into a request one to one. The mode is chosen by the caller, never
		/// derived here.
		/// </summary>
		private ClickRegistrationRequest BuildRequest(ClickRegistrationTypes mode, int position, string url, int responseId, string sessionId)
		{
			return new ClickRegistrationRequest()
		    {
				Mode = mode,
				Position = position,
				Session = sessionId,
				Url = url,
				ResponseId = responseId
		    };
		}
	}
}
