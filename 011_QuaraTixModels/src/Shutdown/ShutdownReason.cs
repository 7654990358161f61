/*
 * Lists the reasons the process can shut down: signals, lost parent or application, and failures
 * in startup, registration and connection steps. No values are set, so each member takes its place
 * in the list, counting from zero, and adding one mid-list renumbers every later member.
 */
namespace QuaraTix.Models.Shutdown {
    public enum ShutdownReason {
        /// <summary>
        /// Value 0, so a ShutdownReason that was never set reads as Terminate.
        /// </summary>
        Terminate,
        ConsoleCancelSignal,
        GGShutodwn,
        GGDisable,
        DuplicateInstance,
        WebsocketClientError,
        WebsocketServerError,
        GGClientRegistration,
        GGWebserverRegistration,
        SendGGAppReadyError,
        UserServiceError,
        Orphaned,
        OnboardingError,
        ChatmixRegistrationError,
        EngineCommunicationRegistrationError,
        UnexpectedSonarVersion,
        ConfigurationFileNotFound,
        AGSInitializationError,
        APOFilesOrDirectoryMissing,
        CantOpenDb,
        MutexAccessDenied,
        RedirectionLibInitializationError,
        ParentProcessExit,
        ConsoleCloseSignal,
        ChatMixServiceExiting,
        DisabledActionReceived,
        AnotherProcessIsRunning,
        FailsToConnectToGGWebSocketClient,
        FailsToConnectToGGWebSocketServer,
        FailsToRegisterToGGHTTPClients,
        FailsToRegisterToGGWebServer,
        FailsToSendAppIsReadyToGG,
        FailsToStartUserService,
        FailsToMonitorGGHealth,
        FailsToRegisterToOnboardingService,
        FailsToRegisterToChatMixService,
        FailsToRegisterToEngineCommunicationService,
        FailsToInitializeRedirectionLibrary,
        FailsToInitializeAGSBasicControl,
        /// <summary>
        /// Last member, value 39; reasons added after it leave existing numbers unchanged.
        /// </summary>
        ApplicationLost,
    }
}
