namespace TorroZo.Common.Workflows;

public enum JobType
{
    None,
    Informational,
    Notification,
    Reminder,
    WorkflowScheduler
}

public enum JobStatus
{
    New,
    Scheduled,
    InProgress,
    Completed,
    Failed,
    Archived
}

/// <summary>A stage task's kind; its job has the JobType of the same name (see ToJobType).</summary>
public enum WorkflowTaskType
{
    None,
    Informational,
    Notification,
    Reminder
}

public enum WorkflowTransitionCriteriaTranslatorType
{
    None,
    DotLiquidTemplate
}

/// <summary>How a stage runs (Controlled ... YearlyScheduled), and the events that start workflows.</summary>
public enum WorkflowExecutionTriggerType
{
    None,
    Controlled,
    ByEventActor,
    Immediate,
    DelayedByHours,
    DelayedByDays,
    HourlyScheduled,
    DailyScheduled,
    WeeklyScheduled,
    MonthlyScheduled,
    YearlyScheduled,
    User_UserCreated,
    User_UserUpdated,
    User_UserDeleted,
    User_PasswordResetRequested,
    SiteUserRegisteredPreValidation,
    SitePasswordChanged,
    CustomerCreated,
    CustomerUpdated,
    CustomerDeleted,
    DirectSystemTriggerFromClient,
    OrderCreatedOnClient,
    OrderUpdatedOnClient,
    OrderStatusChangedToArchived,
    OnAdd,
    OnUpdate,
    OnDelete,
    PostCreate,
    PostUpdate,
    PostDelete,
    PaymentRecordCreated,
    PaymentRecordUpdated,
    PaymentRecordDeleted
}
