-- Workflow script database: whether a workflow may resume, per resume type.
CREATE TABLE WorkflowResume (
    WorkflowID TEXT NOT NULL,
    ResumeType TEXT NOT NULL,
    AllowResume INTEGER NOT NULL,
    PRIMARY KEY (WorkflowID, ResumeType)
);
