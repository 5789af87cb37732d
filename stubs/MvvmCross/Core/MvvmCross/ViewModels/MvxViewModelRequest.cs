// Stand-in for MvvmCross 3: what ShowViewModel hands to the presenter: the view-model type, the values for its
// Init parameters (never null) and the presentation values (null when no presentation bundle was given).
using System;
using System.Collections.Generic;

namespace Cirrious.MvvmCross.ViewModels
{
	public class MvxRequestedBy
	{
		public static readonly MvxRequestedBy UserAction = new MvxRequestedBy();
	}

	public class MvxViewModelRequest
	{
		public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, MvxRequestedBy requestedBy)
		{
			ViewModelType = viewModelType;
			ParameterValues = parameterBundle == null ? new Dictionary<string, string>() : parameterBundle.Data;
			PresentationValues = presentationBundle == null ? null : presentationBundle.Data;
			RequestedBy = requestedBy;
		}

		public Type ViewModelType { get; private set; }
		public IDictionary<string, string> ParameterValues { get; private set; }
		public IDictionary<string, string> PresentationValues { get; private set; }
		public MvxRequestedBy RequestedBy { get; private set; }
	}
}
