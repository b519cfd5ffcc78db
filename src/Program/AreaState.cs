/*
 * Keeps two flags for an area, do-not-disturb and cleaning, raises an event whenever one really
 * changes, and then saves both flags as a single JSON record. The constructor reads that record
 * back straight into the backing fields, so loading fires no events and saves nothing. Loading and
 * saving both go through the persistence object reached via ProgramHelpers.Program. If that object
 * is null, both flags start false and changes are not kept. Errors are logged rather than thrown.
 */
using RenravioInterfaces;
using Serilog;
using Renravio.Core.Sub.ConfigFile;
using Newtonsoft.Json;
using Renravio.Core.Sub.Interfaces;
using Renravio.Core.Sub.Helpers;

namespace Renravio.Core.Sub.Program
{
    public class AreaState : IAreaState
    {
		private readonly ILogger _logger;
		private const string PersistenceDomain = "area-state";
		private const string ItemId = "area-state";

		private bool _dndState;
		private bool _cleaningState;

        public bool InDndState
        {
            get => _dndState;
            set
            {
                // Setting the current value returns here, so no event fires and nothing is
                // written.
                if (_dndState == value)
                    return;

                _dndState = value;
                // Handlers run before the save and already see the new value in the field.
                DndStateChanged?.Invoke(this, value);

                StoreState();
            }
        }

        public bool InCleaningState
        {
            get => _cleaningState;
            set
            {
                if (_cleaningState == value)
                    return;

                _cleaningState = value;
                CleaningStateChanged?.Invoke(this, value);

                StoreState();
            }
        }

		public AreaState(IProgramOptions options)
		{
			_logger = Log.ForContext<AreaState>();
			
			try
			{
				LoadState();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Unable to create AreaState");
			}
		}

		private void LoadState()
		{
			try
			{
				var statepersistence = ProgramHelpers.Program.Persistence;
				// Blocks on the async read; a null persistence object or an empty result leaves
				// both flags false.
				var persistDto = statepersistence?.GetAsync(PersistenceDomain, ItemId).GetAwaiter().GetResult();
				if (string.IsNullOrEmpty(persistDto))
				{
					return;
				}

				var state = JsonConvert.DeserializeObject<AreaStateDto>(persistDto);
				_dndState = state.InDndState;
				_cleaningState = state.InCleaningState;

			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error loading area state");

			}
		}

		private void StoreState()
		{
			try
			{
				// Captures both flags, so every save rewrites the whole record rather than only
				// the flag that changed.
				var stateDto = new AreaStateDto(this);
				var persistDto = JsonConvert.SerializeObject(stateDto);
				ProgramHelpers.Program.Persistence?.SetFireAndForget(PersistenceDomain, ItemId, persistDto);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error storing area state");
			}

		}

        public event EventHandler<bool> DndStateChanged;
        public event EventHandler<bool> CleaningStateChanged;

    }

	public class AreaStateDto
	{
		public bool InDndState { get; set; }
		public bool InCleaningState { get; set; }

		public AreaStateDto() { }
		public AreaStateDto(AreaState state)
        {
			InDndState = state.InDndState;
			InCleaningState = state.InCleaningState;

		}

	}


}
