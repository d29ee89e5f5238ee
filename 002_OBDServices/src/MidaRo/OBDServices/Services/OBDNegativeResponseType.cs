/*
 * Negative response codes an ECU can return. The enum is backed by byte, so a raw response byte
 * casts straight to a member.
 */
namespace MidaRo.OBDServices.Services;

public enum OBDNegativeResponseType : byte
{
	/// <summary>
	/// Zero marks success rather than a reject code.
	/// </summary>
	PositiveResponse = 0,
	GeneralReject = 16,
	ServiceNotSupported = 17,
	SubFunctionNotSupported = 18,
	IncorrectMessageLengthOrInvalidFormat = 19,
	ResponseTooLong = 20,
	BusyRepeatRequest = 33,
	ConditionsNotCorrect = 34,
	RequestSequenceError = 36,
	RequestOutOfRange = 49,
	SecurityAccessDenied = 51,
	InvalidKey = 53,
	ExceedNumberOfAttempts = 54,
	RequiredTimeDelayNotExpired = 55,
	UploadDownloadNotAccepted = 112,
	TransferDataSuspended = 113,
	GeneralProgrammingFailure = 114,
	WrongBlockSequenceCounter = 115,
	/// <summary>
	/// The ECU is still working on the request and a final response will follow, so this is not a
	/// failure.
	/// </summary>
	RequestCorrectlyReceivedResponsePending = 120,
	SubFunctionNotSupportedInActiveSession = 126,
	ServiceNotSupportedInActiveSession = 127,
	RPMTooHigh = 129,
	RPMTooLow = 130,
	EngineIsRunning = 131,
	EngineIsNotRunning = 132,
	EngineRunTimeTooLow = 133,
	TemperatureTooHigh = 134,
	TemperatureTooLow = 135,
	VehicleSpeedTooHigh = 136,
	VehicleSpeedTooLow = 137,
	ThrottlePedalTooHigh = 138,
	ThrottlePedalTooLow = 139,
	TransmissionRangeNotInNeutral = 140,
	TransmissionRangeNotInGear = 141,
	BrakeSwitchNotClosed = 143,
	ShifterLeverNotInPark = 144,
	TorqueConverterClutchLocked = 145,
	VoltageTooHigh = 146,
	VoltageTooLow = 147,
	/// <summary>
	/// A byte with no listed member casts to an unnamed enum value, not to this member.
	/// </summary>
	Unknown = byte.MaxValue
}
