/*
 * Builds the Entity Framework Core model that maps the entity classes to SQL Server tables,
 * setting per entity the key, column names, lengths, nullability, server-side defaults, indexes
 * and foreign keys with their delete behavior. Where one relationship is described from both ends,
 * both descriptions must name the same navigations and foreign key. After the entity blocks, a
 * final pass walks every property of every entity type and attaches encryption value converters to
 * string and byte[] properties marked with EncryptedAttribute. That pass must stay last, because
 * it looks for converters set by the blocks above and picks another converter when it finds one.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore.Metadata;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data
{
    public partial class ObdenixHubDataBaseContext : DbContext
    {
        /// <summary>
        /// EF Core calls this when it first builds the model for this context type and then reuses
        /// that model, so edits here only apply to a newly built model and do not change an
        /// existing database by themselves. A later fluent call for the same property or
        /// relationship overrides an earlier one.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A box group belongs to a user group through UserGroupId. Name is NOT NULL and
            // limited to 500 characters, so a longer name is rejected by SQL Server on insert or
            // update rather than by EF.
            modelBuilder.Entity<BoxGroup>(entity =>
            {
                entity.HasKey(e => e.BoxGroupId);

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID");

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(500);

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                // ClientSetNull clears UserGroupId only on box groups the context is tracking when
                // their user group is deleted. The database constraint itself takes no action, so
                // deleting a user group that still has box group rows not loaded into the context
                // is rejected by SQL Server.
                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.BoxGroups)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_BoxGroups_UserGroups");
            });

            modelBuilder.Entity<BoxStateLog>(entity =>
            {
                // HasName fixes the index name to IX_BoxStateLogs instead of EF's generated name.
                // The index is not unique, so any number of log rows may share one LogDate value.
                entity.HasIndex(e => e.LogDate)
                    .HasName("IX_BoxStateLogs");

                entity.Property(e => e.Id).HasColumnName("ID");

                entity.Property(e => e.BoxId).HasColumnName("BoxID");

                entity.Property(e => e.BoxState)
                    .IsRequired()
                    .HasMaxLength(20);

                // The getdate() default makes EF treat LogDate as generated on add. A new log
                // whose LogDate still holds its CLR default is inserted without that column, SQL
                // Server fills in its local server time, and EF reads the value back after
                // SaveChanges. A caller that sets LogDate explicitly keeps its own value.
                entity.Property(e => e.LogDate)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getdate())");

                // Each state log points at one box. Deleting a box is rejected by the database
                // while log rows for it remain that the context has not nulled or removed, because
                // ClientSetNull adds no database-side action.
                entity.HasOne(d => d.Box)
                    .WithMany(p => p.BoxStateLogs)
                    .HasForeignKey(d => d.BoxId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_BoxStateLog_Boxes");
            });

            // Boxes are keyed by BoxId and hold connection data; every string column here is
            // capped at 100 characters except DeviceID, which allows 250.
            modelBuilder.Entity<Box>(entity =>
            {
                entity.HasKey(e => e.BoxId);

                entity.Property(e => e.BoxId).HasColumnName("BoxID");

                entity.Property(e => e.IPAddress)
                    .HasColumnName("IPAddress")
                    .HasMaxLength(100);

                entity.Property(e => e.Name).HasMaxLength(100);

                // The password is stored as the Base64 text of its UTF-8 bytes and decoded on
                // read, so "abc" is stored as "YWJj". Base64 takes 4 characters per 3 bytes,
                // rounded up, so the 100-character column holds passwords of up to 75 UTF-8 bytes.
                // A stored value that is not valid Base64 makes Convert.FromBase64String throw
                // when the row is read. EF does not pass null to a value converter, so a null
                // password stays NULL. If the property carries EncryptedAttribute, the final pass
                // overwrites this converter.
                entity.Property(e => e.Password)
                    .HasMaxLength(100)
                    .HasConversion(
                        v => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(v)),
                        v => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(v)));

                entity.Property(e => e.IsWindowsAdminUser).HasColumnName("IsWindowsAdminUser");

                entity.Property(e => e.RuntimeVersion).HasMaxLength(100);

                entity.Property(e => e.RuntimeBranch).HasColumnName("RuntimeBranch").HasMaxLength(100);

                entity.Property(e => e.DeviceID)
                    .HasMaxLength(250);

                // ConnectionEncrypted and VisualizationID get no facets; these bare Property calls
                // only make sure they are mapped with conventional column names and types.
                entity.Property(e => e.ConnectionEncrypted);

                entity.Property(e => e.Username).HasMaxLength(100);

                entity.Property(e => e.VisualizationID);
            });

            // Models.Environment is written with its namespace because System.Environment is also
            // in scope through the using directive; Models.Version below is qualified for the same
            // reason against System.Version. UserGroupKey is required up to 500 characters, while
            // PbexPath is required with no length limit set.
            modelBuilder.Entity<Models.Environment>(entity =>
            {
                entity.HasKey(e => e.EnvironmentId);

                entity.Property(e => e.EnvironmentId).HasColumnName("EnvironmentID");

                entity.Property(e => e.UserGroupKey)
                    .IsRequired()
                    .HasMaxLength(500);

                entity.Property(e => e.PbexPath)
                    .IsRequired();
            });

            // Notifications belong to a user group. BoxRequestUrl is required up to 1500
            // characters and Description is required with no length limit, while BoxDeviceId and
            // BoxName have no IsRequired call and allow 250 characters each.
            modelBuilder.Entity<Notification>(entity =>
            {
                entity.HasKey(e => e.NotificationId);

                entity.Property(e => e.NotificationId).HasColumnName("NotificationID");

                entity.Property(e => e.BoxDeviceId).HasColumnName("BoxDeviceID").HasMaxLength(250);

                entity.Property(e => e.BoxName).HasMaxLength(250);

                entity.Property(e => e.BoxRequestUrl).IsRequired().HasMaxLength(1500);

                // CreateTime is filled by getdate() in the database when a new notification leaves
                // it at its CLR default, so the stored time is the server's local clock, not the
                // application's.
                entity.Property(e => e.CreateTime)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getdate())");

                entity.Property(e => e.Description)
                    .IsRequired();

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                // ClientCascade makes EF delete the notifications it is tracking when their user
                // group is deleted, but the database constraint takes no action. Deleting a group
                // whose notifications are not loaded into the context is therefore rejected by SQL
                // Server. WithMany() has no argument because no collection of notifications is
                // configured on the user group.
                entity.HasOne(d => d.UserGroup)
                    .WithMany()
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientCascade)
                    .HasConstraintName("FK_Notifications_UserGroups");

                // NotificationGuid is a uniqueidentifier column. When a new row leaves it at its
                // CLR default, EF omits it from the INSERT and newid() generates one; a caller
                // that assigns its own Guid keeps that value.
                entity.Property(e => e.NotificationGuid)
                    .HasColumnType("uniqueidentifier")
                    .HasDefaultValueSql("(newid())");
            });

            // Sessions belong to a user. CreateTime defaults to getdate() on insert, whereas
            // Expires and LogoutTime have no default, so they hold only what the code writes.
            // UserName is required and limited to 250 characters.
            modelBuilder.Entity<Session>(entity =>
            {
                entity.HasKey(e => e.SessionId);

                entity.Property(e => e.SessionId).HasColumnName("SessionID");

                entity.Property(e => e.CreateTime)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getdate())");

                entity.Property(e => e.Expires)
                    .HasColumnType("datetime");

                entity.Property(e => e.LogoutTime)
                    .HasColumnType("datetime");

                entity.Property(e => e.UserId).HasColumnName("UserID");

                entity.Property(e => e.UserName)
                    .IsRequired()
                    .HasMaxLength(250);

                // Deleting a user with session rows still in the database is rejected, since
                // ClientSetNull only clears UserId on tracked sessions.
                entity.HasOne(d => d.User)
                    .WithMany(p => p.Sessions)
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_Sessions_Users");
            });

            // Settings are rows of name, type and value; SettingType is required up to 50
            // characters and SettingValue is required with no length limit.
            modelBuilder.Entity<Setting>(entity =>
            {
                entity.HasKey(e => e.SettingId);

                // The unique index IX_Settings allows each SettingName once. Saving a second
                // setting with an existing name fails in SaveChanges with a DbUpdateException, so
                // code that adds a setting has to look for an existing row with that name first.
                entity.HasIndex(e => e.SettingName)
                    .HasName("IX_Settings")
                    .IsUnique();

                entity.Property(e => e.SettingId).HasColumnName("SettingID");

                // IsUnicode(false) maps SettingName to varchar(300) instead of nvarchar, so
                // characters outside the column's code page are not kept as written.
                // UserPreference.Name is mapped the same way.
                entity.Property(e => e.SettingName)
                    .IsRequired()
                    .HasMaxLength(300)
                    .IsUnicode(false);

                entity.Property(e => e.SettingType)
                    .IsRequired()
                    .HasMaxLength(50);

                entity.Property(e => e.SettingValue).IsRequired();
            });

            modelBuilder.Entity<SharedConnectionType>(entity =>
            {
                entity.HasKey(e => e.SharedConnectionTypeId);

                // ValueGeneratedNever turns off key generation for SharedConnectionTypeId, so each
                // new connection type must be given its ID by the caller; inserting two types with
                // the same ID fails on the primary key. SharedConnection rows refer to these IDs.
                entity.Property(e => e.SharedConnectionTypeId)
                    .HasColumnName("SharedConnectionTypeID")
                    .ValueGeneratedNever();

                entity.Property(e => e.TypeName)
                    .IsRequired()
                    .HasMaxLength(50);
            });

            // A shared connection has an owner user and a type. Name is required and Identifier
            // optional, both up to 500 characters, and PropertiesJson is stored in the column
            // PropertiesJSON with no length limit set.
            modelBuilder.Entity<SharedConnection>(entity =>
            {
                entity.HasKey(e => e.SharedConnectionId);

                entity.Property(e => e.SharedConnectionId).HasColumnName("SharedConnectionID");

                entity.Property(e => e.Identifier).HasMaxLength(500);

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(500);

                entity.Property(e => e.OwnerUserId).HasColumnName("OwnerUserID");

                entity.Property(e => e.PropertiesJson).HasColumnName("PropertiesJSON");

                entity.Property(e => e.SharedConnectionTypeId).HasColumnName("SharedConnectionTypeID");

                // Both foreign keys use ClientSetNull, so neither deleting the owner user nor
                // deleting the connection type cascades in the database; the connections that
                // reference them must be reassigned or removed first.
                entity.HasOne(d => d.OwnerUser)
                    .WithMany(p => p.SharedConnections)
                    .HasForeignKey(d => d.OwnerUserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedConnections_Users");

                entity.HasOne(d => d.SharedConnectionType)
                    .WithMany(p => p.SharedConnections)
                    .HasForeignKey(d => d.SharedConnectionTypeId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedConnections_SharedConnectionTypes");
            });

            // The primary key constraint gets the explicit name PK_SharedVariableList rather than
            // EF's generated one.
            modelBuilder.Entity<SharedVariableList>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListId).HasName("PK_SharedVariableList");

                entity.Property(e => e.SharedVariableListId).HasColumnName("SharedVariableListID");

                // Name is a computed column: SQL Server evaluates object_name() on
                // SharedVariableListDBObjectID, giving the name of the database object with that
                // ID, or NULL when no such object exists. EF never writes this column and reads it
                // back after insert and update. The length of 128 matches SQL Server's limit for
                // object names.
                entity.Property(e => e.Name)
                .HasMaxLength(128)
                .HasComputedColumnSql("(object_name([SharedVariableListDBObjectID]))");

                entity.Property(e => e.OwnerUserId).HasColumnName("OwnerUserID");

                entity.Property(e => e.SharedVariableListDbobjectId).HasColumnName("SharedVariableListDBObjectID");

                // SharedVariableListDBObjectName is an ordinary stored column of up to 250
                // characters and is not derived from the computed Name above, so the two can hold
                // different text.
                entity.Property(e => e.SharedVariableListDbobjectName)
                    .HasColumnName("SharedVariableListDBObjectName")
                    .HasMaxLength(250);

                entity.HasOne(d => d.OwnerUser)
                    .WithMany(p => p.SharedVariableLists)
                    .HasForeignKey(d => d.OwnerUserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableLists_Users");

                // This one-to-many is also configured from the dependent side in the
                // SharedVariableListColumnValidation block. EF merges both into one relationship,
                // so navigation names and the foreign key must stay the same in both places. With
                // no OnDelete given, EF's default applies: Cascade if SharedVariableListId is
                // non-nullable, ClientSetNull if it is nullable.
                entity.HasMany(e => e.SharedVariableListColumnValidations)
                  .WithOne(e => e.SharedVariableList)
                  .HasForeignKey(e => e.SharedVariableListId);
            });

            // Column validations are keyed by SharedVariableListColumnSettingsId. ColumnName and
            // ValidationType are required. A maximum length of int.MaxValue is above SQL Server's
            // nvarchar limit of 4000, so these columns, like ValidationValue and
            // ValidationListColumnName, map to nvarchar(max).
            modelBuilder.Entity<SharedVariableListColumnValidation>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListColumnSettingsId);

                entity.Property(e => e.ColumnName)
                    .IsRequired()
                    .HasMaxLength(int.MaxValue);

                entity.Property(e => e.ValidationType)
                    .IsRequired()
                    .HasMaxLength(int.MaxValue);

                entity.Property(e => e.ValidationValue)
                    .HasMaxLength(int.MaxValue);

                entity.Property(e => e.ValidationListId).HasColumnName("ValidationListID");

                entity.Property(e => e.ValidationListColumnName)
                    .HasMaxLength(int.MaxValue);

                entity.HasOne(d => d.SharedVariableList)
                .WithMany(p => p.SharedVariableListColumnValidations)
                .HasForeignKey(d => d.SharedVariableListId);

                // SetNull makes SQL Server clear ValidationListId when the referenced validation
                // list is deleted, and EF does the same for tracked rows, so the validation
                // remains but without a list. WithMany() is empty because no inverse collection is
                // configured.
                entity.HasOne(d => d.ValidationList)
                    .WithMany()
                    .HasForeignKey(d => d.ValidationListId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_SharedVariableListColumnValidations_ValidationList");
            });

            // Column permissions have no CLR foreign key property. The string
            // "SharedVariableListPermissionsID" makes EF create a shadow property of that name,
            // which code reads or sets only through the change tracker or EF.Property in queries.
            // Because it has no PropertyInfo, the encryption pass at the end skips it.
            modelBuilder.Entity<SharedVariableListColumnPermissions>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListColumnPermissionsId);

                entity.Property(e => e.SharedVariableListColumnPermissionsId)
                    .HasColumnName("SharedVariableListColumnPermissionsID");

                // The same relationship is declared again from the principal side in the
                // SharedVariableListPermissions block with the same shadow key and constraint
                // name; both declarations describe one relationship and must be changed together.
                entity.HasOne(d => d.SharedVariableListPermissions)
                .WithMany()
                .HasForeignKey("SharedVariableListPermissionsID")
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_SharedVariableListColumnPermissions_SharedVariableListPermissions");
            });

            // Per-user column settings for a shared variable list. Both foreign keys use
            // ClientSetNull and no inverse collection, so deleting the list or the user is
            // rejected by the database while such settings remain.
            modelBuilder.Entity<SharedVariableListColumnUserSettings>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListColumnUserSettingsId);

                entity.Property(e => e.SharedVariableListColumnUserSettingsId)
                    .HasColumnName("SharedVariableListColumnUserSettingsID");

                // With no CLR collection on the list side, these settings are reachable only by
                // querying this set with SharedVariableListId, not by navigating from the list.
                entity.HasOne(d => d.SharedVariableList)
                    .WithMany()
                    .HasForeignKey(d => d.SharedVariableListId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableListColumnUserSettings_SharedVariableLists");

                entity.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableListColumnUserSettings_Users");
            });

            // Permission rows are keyed by SharedVariableListPermissionsId and sit between a user
            // group's list assignment and the per-column permissions.
            modelBuilder.Entity<SharedVariableListPermissions>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListPermissionsId);

                entity.Property(e => e.SharedVariableListPermissionsId)
                    .HasColumnName("SharedVariableListPermissionsID");

                // One-to-one with UserGroupSharedVariableList. The generic
                // HasForeignKey<SharedVariableListPermissions> puts the key on this side as the
                // shadow property UserGroupSharedVariableListID, and EF gives a one-to-one foreign
                // key a unique index, so each assignment has at most one permissions row.
                entity.HasOne<UserGroupSharedVariableList>(d => d.UserGroupSharedVariableList)
                    .WithOne(x => x.Permissions)
                    .HasForeignKey<SharedVariableListPermissions>("UserGroupSharedVariableListID")
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableListPermissions_UserGroupSharedVariableLists");

                // One permissions row holds many column permissions through the same shadow key
                // used in the column permissions block.
                entity.HasMany<SharedVariableListColumnPermissions>(d => d.ColumnPermissions)
                .WithOne(p => p.SharedVariableListPermissions)
                .HasForeignKey("SharedVariableListPermissionsID")
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_SharedVariableListColumnPermissions_SharedVariableListPermissions");
            });

            // Per-user settings for a whole shared variable list, linked to the list and the user
            // with ClientSetNull and no inverse collections, so rows must be removed before their
            // list or user can be deleted.
            modelBuilder.Entity<SharedVariableListUserSettings>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListUserSettingsId);

                entity.Property(e => e.SharedVariableListUserSettingsId)
                    .HasColumnName("SharedVariableListUserSettingsID");


                entity.HasOne(d => d.SharedVariableList)
                    .WithMany()
                    .HasForeignKey(d => d.SharedVariableListId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableListColumnUserSettings_SharedVariableLists");

                entity.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableListColumnUserSettings_Users");
            });

            // UserGroupBox assigns a box to a user group inside a box group and carries its own
            // Username, Password and IsWindowsAdminUser for that assignment.
            modelBuilder.Entity<UserGroupBox>(entity =>
            {
                entity.HasKey(e => e.UserGroupBoxId);

                entity.Property(e => e.UserGroupBoxId).HasColumnName("UserGroupBoxID");

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID");

                entity.Property(e => e.BoxId).HasColumnName("BoxID");

                // Same Base64 conversion as Box.Password, so the stored text again caps the
                // password at 75 UTF-8 bytes. HasMaxLength after HasConversion still sets the
                // column length, since facets on one property are independent of call order.
                entity.Property(e => e.Password)
                    .HasConversion(
                        v => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(v)),
                        v => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(v)))
                    .HasMaxLength(100);

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                entity.Property(e => e.Username).HasMaxLength(100);

                entity.Property(e => e.IsWindowsAdminUser).HasColumnName("IsWindowsAdminUser");

                // The box group, box and user group links all use ClientSetNull, so deleting any
                // of these parents is rejected by the database while assignment rows for it
                // remain.
                entity.HasOne(d => d.BoxGroup)
                    .WithMany(p => p.UserGroupBoxes)
                    .HasForeignKey(d => d.BoxGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupBoxes_BoxGroups");

                entity.HasOne(d => d.Box)
                    .WithMany(p => p.UserGroupBoxes)
                    .HasForeignKey(d => d.BoxId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupBoxes_Boxes");

                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.UserGroupBoxes)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupBoxes_UserGroups");
                
                // Each assignment has at most one BoxPermission, with the foreign key
                // UserGroupBoxId on BoxPermission. Cascade deletes the permission row in the
                // database together with its assignment. The BoxPermission block adds a matching
                // unique index on UserGroupBoxId.
                entity.HasOne(e => e.BoxPermission)
                    .WithOne(e => e.UserGroupBox)    
                    .HasForeignKey<BoxPermission>(e => e.UserGroupBoxId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Join rows that give a user group access to a shared connection; a connection or
            // group with join rows left in the database cannot be deleted, because both ends use
            // ClientSetNull.
            modelBuilder.Entity<UserGroupSharedConnection>(entity =>
            {
                entity.HasKey(e => e.UserGroupSharedConnectionId);

                entity.Property(e => e.UserGroupSharedConnectionId)
                    .HasColumnName("UserGroupSharedConnectionID");

                entity.Property(e => e.SharedConnectionId).HasColumnName("SharedConnectionID");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                entity.HasOne(d => d.SharedConnection)
                    .WithMany(p => p.UserGroupSharedConnections)
                    .HasForeignKey(d => d.SharedConnectionId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupSharedConnections_SharedConnections");

                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.UserGroupSharedConnections)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupSharedConnections_UserGroups");
            });

            // Groups of shared variable lists per user group, with Name up to 128 characters and
            // the primary key named PK_SharedVariableListGroup.
            modelBuilder.Entity<SharedVariableListGroup>(entity =>
            {
                entity.HasKey(e => e.SharedVariableListGroupId).HasName("PK_SharedVariableListGroup");

                entity.Property(e => e.SharedVariableListGroupId).HasColumnName("SharedVariableListGroupID");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                entity.Property(e => e.Name).HasMaxLength(128);

                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.SharedVariableListGroups)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_SharedVariableListGroups_UserGroups");
            });

            // Assigns a shared variable list to a user group and can file the assignment under a
            // list group.
            modelBuilder.Entity<UserGroupSharedVariableList>(entity =>
            {
                entity.HasKey(e => e.UserGroupSharedVariableListId);

                entity.Property(e => e.UserGroupSharedVariableListId)
                    .HasColumnName("UserGroupSharedVariableListID");

                entity.Property(e => e.SharedVariableListId).HasColumnName("SharedVariableListID");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");
                entity.Property(e => e.SharedVariableListGroupId).HasColumnName("SharedVariableListGroupID");

                entity.HasOne(d => d.SharedVariableList)
                    .WithMany(p => p.UserGroupSharedVariableLists)
                    .HasForeignKey(d => d.SharedVariableListId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupSharedVariableLists_SharedVariableLists");

                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.UserGroupSharedVariableLists)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupSharedVariableLists_UserGroups");

                // SetNull means deleting a list group leaves its assignments in place with
                // SharedVariableListGroupId cleared, so the lists drop out of the group instead of
                // being removed.
                entity.HasOne(d => d.SharedVariableListGroup)
                    .WithMany(p => p.UserGroupSharedVariableLists)
                    .HasForeignKey(d => d.SharedVariableListGroupId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_UserGroupSharedVariableLists_SharedVariableListGroups");

            });

            modelBuilder.Entity<UserGroupUser>(entity =>
            {
                entity.HasKey(e => e.UserGroupUserId);

                // The unique index on (UserGroupId, UserId) lets a user join a given group once:
                // saving (5, 9) twice fails in SaveChanges, while (5, 9) and (6, 9) can both
                // exist.
                entity.HasIndex(e => new { e.UserGroupId, e.UserId })
                    .HasName("ix_UserGroupID_UserID")
                    .IsUnique();

                entity.Property(e => e.UserGroupUserId).HasColumnName("UserGroupUserID");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                entity.Property(e => e.UserId).HasColumnName("UserID");

                // Both links use ClientSetNull, so membership rows must be removed before their
                // group or user can be deleted in the database.
                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.UserGroupUsers)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupUsers_UserGroupUsers");

                entity.HasOne(d => d.User)
                    .WithMany(p => p.UserGroupUsers)
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroupUsers_Users");
            });

            // User groups need a Key and a Name, each up to 500 characters, and have an owner
            // user. Deleting the owner is rejected by the database while the group still exists,
            // since the link is ClientSetNull.
            modelBuilder.Entity<UserGroup>(entity =>
            {
                entity.HasKey(e => e.UserGroupId);

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                entity.Property(e => e.Key)
                    .IsRequired()
                    .HasMaxLength(500);

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(500);

                entity.Property(e => e.OwnerUserId).HasColumnName("OwnerUserID");

                entity.HasOne(d => d.OwnerUser)
                    .WithMany(p => p.UserGroups)
                    .HasForeignKey(d => d.OwnerUserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_UserGroups_Users");
            });

            // Users require UserName up to 150 characters; FirstName and LastName allow 150 and
            // DomainUserName 250.
            modelBuilder.Entity<Models.User>(entity =>
            {
                entity.HasKey(e => e.UserId);

                entity.Property(e => e.UserId).HasColumnName("UserID");

                entity.Property(e => e.DomainUserName).HasMaxLength(250);

                entity.Property(e => e.FirstName).HasMaxLength(150);

                entity.Property(e => e.LastName).HasMaxLength(150);

                entity.Property(e => e.UserName)
                    .IsRequired()
                    .HasMaxLength(150);

                // The database default false is also the CLR default for bool, so a new user whose
                // flag is left unset is stored as false whether or not EF sends the value.
                // ObdenixLinkUserLicensedAt has no default.
                entity.Property(e => e.IsObdenixLinkUserLicensed)
                    .HasDefaultValue(false);

                entity.Property(e => e.ObdenixLinkUserLicensedAt)
                    .HasColumnType("datetime");
            });

            // HasNoKey makes Version a keyless entity: EF can query it but never tracks it or
            // writes it through SaveChanges. CurrentVersion is required up to 20 characters.
            modelBuilder.Entity<Models.Version>(entity =>
            {
                entity.HasNoKey();

                entity.Property(e => e.CurrentVersion)
                    .IsRequired()
                    .HasMaxLength(20);
            });

            // There is no HasKey call, so EF's convention picks VersionHistoryId as the key
            // because it is named after the type plus "Id". ScriptFileName is required up to 250
            // characters and CreatedDate defaults to getdate().
            modelBuilder.Entity<VersionHistory>(entity =>
            {
                entity.Property(e => e.VersionHistoryId).HasColumnName("VersionHistoryID");

                entity.Property(e => e.CreatedDate)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getdate())");

                entity.Property(e => e.ScriptFileName)
                    .IsRequired()
                    .HasMaxLength(250);
            });

            // User preferences are name/value pairs per user; Name is varchar(300) and Value is
            // required with no length limit.
            modelBuilder.Entity<UserPreference>(entity =>
            {
                entity.HasKey(e => e.UserPreferenceId);

                entity.Property(e => e.UserPreferenceId).HasColumnName("UserPreferenceID");

                entity.Property(e => e.Name)
                    .IsRequired()
                    .HasMaxLength(300)
                    .IsUnicode(false);

                entity.Property(e => e.Value)
                    .IsRequired();

                // The relationship is required and has no OnDelete, so EF's default for required
                // relationships applies: Cascade, meaning deleting a user deletes its preferences
                // in the database.
                entity.HasOne(d => d.User)
                    .WithMany(p => p.UserPreferences)
                    .HasForeignKey(d => d.UserId)
                    .IsRequired()
                    .HasConstraintName("FK_UserPreferences_Users");
            });

            // Stores the required GroupExpanded flag per user and box group.
            modelBuilder.Entity<UserBoxGroupPreference>(entity =>
            {
                entity.HasKey(e => e.UserBoxGroupPreferenceId);

                entity.Property(e => e.UserBoxGroupPreferenceId)
                    .HasColumnName("UserBoxGroupPreferenceID");

                entity.Property(e => e.GroupExpanded)
                    .HasColumnName("GroupExpanded")
                    .IsRequired();

                // Both required links cascade, so deleting either the user or the box group
                // removes the preference rows that point at it.
                entity.HasOne(d => d.User)
                    .WithMany(p => p.UserBoxGroupPreferences)
                    .HasForeignKey(d => d.UserId)
                    .IsRequired()
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_UserBoxGroupPreferences_Users");

                entity.HasOne(d => d.BoxGroup)
                    .WithMany(p => p.UserBoxGroupPreferences)
                    .HasForeignKey(d => d.BoxGroupId)
                    .IsRequired()
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_UserBoxGroupPreferences_BoxGroups");
            });

            // Email notification settings hold a required address of up to 100 characters per user
            // group.
            modelBuilder.Entity<EmailNotificationSetting>(entity =>
            {
                entity.HasKey(e => e.EmailNotificationSettingId);

                entity.Property(e => e.EmailNotificationSettingId).HasColumnName("EmailNotificationSettingID");

                entity.Property(e => e.EmailAddress)
                    .IsRequired()
                    .HasMaxLength(100);


                // Deleting a user group cascades to its settings and, through the
                // EmailNotification block, on to the email notifications of those settings.
                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.EmailNotificationSettings)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_EmailNotificationSettings_UserGroups");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID");

                // EF always sends IsEnabled on insert, so the database default applies only to
                // rows inserted outside EF and a new row saved with IsEnabled = false stays false.
                entity.Property(e => e.IsEnabled)
                    .HasDefaultValue(true)
                    .ValueGeneratedNever()
                    .IsRequired();

            });

            // Push subscriptions require Endpoint (500 characters), Key, Auth and FallbackEmail
            // (100 each) per user and user group. Failed is a datetime with no default.
            modelBuilder.Entity<PushNotificationSubscription>(entity =>
            {
                entity.HasKey(e => e.PushNotificationSubscriptionID);
                entity.Property(e => e.PushNotificationSubscriptionID)
                    .HasColumnName("PushNotificationSubscriptionID");

                // The column name is UserId, unlike the UserID spelling used by the other tables
                // here, so raw SQL against this table must use that exact name.
                entity.Property(e => e.UserId)
                    .IsRequired()
                    .HasColumnName("UserId");

                entity.Property(e => e.FallbackEmail)
                    .IsRequired()
                    .HasMaxLength(100);

                entity.Property(e => e.Endpoint)
                    .IsRequired()
                    .HasMaxLength(500);

                entity.Property(e => e.Key)
                    .IsRequired()
                    .HasMaxLength(100);

                entity.Property(e => e.Auth)
                    .IsRequired()
                    .HasMaxLength(100);

                entity.Property(e => e.Failed)
                    .HasColumnType("datetime");

                // CreatedAt is required and filled by GETDATE() when a new subscription leaves it
                // at its CLR default.
                entity.Property(e => e.CreatedAt)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("GETDATE()")
                    .IsRequired();

                entity.Property(e => e.UserGroupId)
                    .HasColumnName("UserGroupID")
                    .IsRequired();

                // Both links use ClientSetNull and no inverse collection; deleting a user or user
                // group with subscriptions left in the database is rejected by SQL Server.
                entity.HasOne(d => d.UserGroup)
                    .WithMany()
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PushNotificationSubscriptions_UserGroups");

                entity.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_PushNotificationSubscriptions_Users");
            });

            // An email notification belongs to an email notification setting and may point to the
            // notification it was sent for.
            modelBuilder.Entity<EmailNotification>(entity =>
            {
                entity.HasKey(e => e.EmailNotificationId);
                entity.Property(e => e.EmailNotificationId).HasColumnName("EmailNotificationID");

                // Cascade removes the emails of a deleted setting, both tracked ones and, through
                // the constraint, those in the database.
                entity.HasOne(d => d.EmailNotificationSetting)
                    .WithMany(p => p.EmailNotifications)
                    .HasForeignKey(d => d.EmailNotificationSettingId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_EmailNotifications_EmailNotificationSettings");

                entity.Property(e => e.EmailNotificationSettingId).HasColumnName("EmailNotificationSettingID");

                // SetNull keeps the email records when their notification is deleted and clears
                // NotificationID on them.
                entity.HasOne(d => d.Notification)
                    .WithMany(p => p.EmailNotifications)
                    .HasForeignKey(d => d.NotificationId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_EmailNotifications_Notifications");

                entity.Property(p => p.NotificationId).HasColumnName("NotificationID");

                // The same rule applies here: SendResult is always sent on insert, so a new
                // EmailNotification saved with SendResult = false is stored as false.
                entity.Property(p => p.SendResult)
                    .IsRequired()
                    .HasDefaultValue(true)
                    .ValueGeneratedNever();

                // SendRetries starts at 0, which is also the CLR default for an integer, so a new
                // row has zero retries whether or not EF sends the value. CreateTime below is
                // filled by getdate() when left at its CLR default.
                entity.Property(p => p.SendRetries)
                    .IsRequired()
                    .HasDefaultValue(0);

                entity.Property(p => p.CreateTime)
                    .HasColumnType("datetime")
                    .IsRequired()
                    .HasDefaultValueSql("getdate()");

            });
            
            // MQTT variables belong to a user group and may also point to a shared variable list
            // and a flow output list. Topic and DataType are required.
            modelBuilder.Entity<MqttVariable>(entity =>
            {
                entity.HasKey(e => e.MqttVariableId);

                entity.Property(e => e.MqttVariableId).HasColumnName("MqttVariableID");


                // Deleting a user group cascades to its MQTT variables and from there to their
                // string constraints, number constraint and data exchange config, which all
                // cascade from the variable.
                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.MqttVariables)
                    .HasForeignKey(d => d.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_MqttVariables_UserGroups");

                entity.Property(e => e.Topic).IsRequired();
                entity.Property(e => e.DataType).IsRequired();

                // Timestamp is required and filled by getdate() when a new variable leaves it at
                // its CLR default.
                entity.Property(e => e.Timestamp)
                    .HasColumnType("datetime")
                    .IsRequired()
                    .HasDefaultValueSql("getdate()");

                entity.Property(e => e.SharedVariableListId)
                    .HasColumnName("SharedVariableListID");

                // SetNull on both optional links: deleting the shared variable list or the output
                // list keeps the variable and clears SharedVariableListID or HubFlowOutputListId.
                entity.HasOne(d => d.SharedVariableList)
                    .WithMany(p => p.MqttVariables)
                    .HasForeignKey(d => d.SharedVariableListId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_MqttVariables_SharedVariableLists");

                entity.HasOne(d => d.HubFlowOutputList)
                    .WithMany(p => p.MqttVariables)
                    .HasForeignKey(d => d.HubFlowOutputListId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_MqttVariables_HubFlowOutputLists");
            });

            // A variable can have many string constraints, each with a required Value, removed
            // together with the variable.
            modelBuilder.Entity<MqttVariableStringConstraint>(entity =>
            {
                entity.HasKey(e => e.MqttVariableStringConstraintId);

                entity.Property(e => e.MqttVariableStringConstraintId).HasColumnName("MqttVariableStringConstraintID");

                entity.HasOne(d => d.MqttVariable)
                    .WithMany(p => p.StringConstraints)
                    .HasForeignKey(d => d.MqttVariableId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_MqttStringConstraints_MqttVariables");

                entity.Property(e => e.Value).IsRequired();
            });

            // A variable has at most one number constraint: the foreign key MqttVariableId sits on
            // the constraint, and EF gives a one-to-one foreign key a unique index.
            modelBuilder.Entity<MqttVariableNumberConstraint>(entity =>
            {
                entity.HasKey(e => e.MqttVariableNumberConstraintId);

                entity.Property(e => e.MqttVariableNumberConstraintId).HasColumnName("MqttVariableNumberConstraintID");

                entity.HasOne(d => d.MqttVariable)
                    .WithOne(p => p.NumberConstraint)
                    .HasForeignKey<MqttVariableNumberConstraint>(d => d.MqttVariableId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_MqttNumberConstraints_MqttVariables");
            });

            // The table is mapped explicitly to dbo.ApiKeys with the primary key named PK_ApiKeys,
            // and ApiKeyId is generated by the database on insert.
            modelBuilder.Entity<ApiKey>(entity =>
            {
                entity.ToTable("ApiKeys", "dbo");
                entity.HasKey(e => e.ApiKeyId)
                    .HasName("PK_ApiKeys");

                entity.Property(e => e.ApiKeyId)
                    .IsRequired()
                    .ValueGeneratedOnAdd();

                entity.Property(e => e.UserGroupID)
                    .IsRequired();

                entity.Property(e => e.Key)
                    .IsRequired()
                    .HasMaxLength(255);

                // CreatedDate is filled by GETDATE() when a new key leaves it at its CLR default.
                entity.Property(e => e.CreatedDate)
                    .IsRequired()
                    .HasDefaultValueSql("GETDATE()");

                entity.Property(e => e.ExpiryDate);

                // Unlike IsEnabled in the email settings, no ValueGeneratedNever is set here, so
                // EF treats IsActive and Revoked as generated on add and leaves them out of the
                // INSERT when they hold their CLR default. A new key saved with IsActive at that
                // default is stored as 1, and Revoked in the same case as 0.
                entity.Property(e => e.IsActive)
                    .IsRequired()
                    .HasDefaultValueSql("1");
                
                entity.Property(e => e.Revoked)
                    .IsRequired()
                    .HasDefaultValueSql("0");

                // No OnDelete is given, and UserGroupID is marked required, so EF's default for
                // required relationships applies: Cascade, removing a user group's API keys when
                // the group is deleted.
                entity.HasOne(d => d.UserGroup)
                    .WithMany(p => p.ApiKeys)
                    .HasForeignKey(d => d.UserGroupID)
                    .HasConstraintName("FK_ApiKeys_UserGroups");
            });

            // A box group has at most one uptime schedule, with the unique foreign key on the
            // schedule; the schedule is deleted with its box group. StartUpTimes and ShutDownTimes
            // are required.
            modelBuilder.Entity<BoxGroupUptimeSchedule>(entity =>
            {
                entity.HasKey(e => e.BoxGroupUptimeScheduleId);
                entity.Property(e => e.BoxGroupUptimeScheduleId).HasColumnName("BoxGroupUptimeScheduleID");

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID")
                    .IsRequired();

                entity.HasOne(a => a.BoxGroup)
                    .WithOne(a => a.UptimeSchedule)
                    .HasForeignKey<BoxGroupUptimeSchedule>(b => b.BoxGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_UptimeSchedules_BoxGroups");

                entity.Property(e => e.StartUpTimes)
                    .IsRequired();
                entity.Property(e => e.ShutDownTimes)
                    .IsRequired();

            });

            // A box group has at most one scheduled update, deleted with the group. DateTime is
            // required and filled by getdate() when left at its CLR default.
            modelBuilder.Entity<BoxGroupScheduledUpdate>(entity =>
            {
                entity.HasKey(e => e.BoxGroupScheduledUpdateId);
                entity.Property(e => e.BoxGroupScheduledUpdateId).HasColumnName("BoxGroupScheduledUpdateID");

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID")
                    .IsRequired();

                entity.HasOne(a => a.BoxGroup)
                    .WithOne(a => a.ScheduledUpdate)
                    .HasForeignKey<BoxGroupScheduledUpdate>(b => b.BoxGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxGroupScheduledUpdates_BoxGroups");

                entity.Property(e => e.DateTime).HasColumnType("datetime")
                    .HasDefaultValueSql("getdate()")
                    .IsRequired();
            });

            // Update history entries belong to a box group and a user group and are removed when
            // either is deleted. Message and Successful are required, and the key column keeps the
            // spelling BoxUpdateId.
            modelBuilder.Entity<BoxGroupUpdateHistoryEntry>(entity =>
            {
                entity.HasKey(e => e.BoxUpdateId);
                entity.Property(e => e.BoxUpdateId).HasColumnName("BoxUpdateId");

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID")
                    .IsRequired();

                entity.HasOne(a => a.BoxGroup)
                    .WithMany(a => a.BoxUpdateHistory)
                    .HasForeignKey(b => b.BoxGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxGroupScheduledUpdateHistory_BoxGroups");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID")
                    .IsRequired();

                entity.HasOne(a => a.UserGroup)
                    .WithMany(a => a.BoxUpdateHistory)
                    .HasForeignKey(b => b.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxGroupScheduledUpdateHistory_UserGroups");

                entity.Property(e => e.Message).HasColumnName("Message")
                    .IsRequired();

                entity.Property(e => e.Successful).HasColumnName("Successful")
                    .IsRequired();
            });

            // The unique index on UserGroupBoxId enforces the one-to-one with UserGroupBox
            // declared in that block, so a second permission row for the same assignment fails on
            // insert.
            modelBuilder.Entity<BoxPermission>(entity =>
            {
                entity.ToTable("BoxPermissions");
                entity.HasKey(e => e.BoxPermissionId);
                entity.HasIndex(e => e.UserGroupBoxId)
                    .IsUnique();

                // The ten permission flags are NOT NULL with a database default of false, which is
                // also the CLR default for bool, so a permission row created without setting a
                // flag stores false for it.
                entity.Property(e => e.ManageUsers).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.ManageLogs).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.ManageApplications).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.ReadData).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.WriteData).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.SetProperties).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.SetResources).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.TakeScreenshot).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.SystemSettings).HasDefaultValue(false).IsRequired();
                entity.Property(e => e.AllowCloudCommunication).HasDefaultValue(false).IsRequired();
            });

            // Only the table name EncryptionKeys is set; key and columns follow EF's conventions.
            modelBuilder.Entity<EncryptionKey>(entity =>
            {
                entity.ToTable("EncryptionKeys");
            });

            // RefreshTokens gets a required CreatedAt filled by GETDATE() when a new token leaves
            // it at its CLR default.
            modelBuilder.Entity<RefreshToken>(entity =>
            {
                entity.ToTable("RefreshTokens");
                entity.Property(e => e.CreatedAt).IsRequired()
                    .HasDefaultValueSql("GETDATE()");
            });

            modelBuilder.Entity<BoxTrustRequest>(entity =>
            {
                entity.ToTable("BoxTrustRequests");
                // modelBuilder.Entity<BoxTrustRequest>() returns a builder for the same entity
                // type as entity, so the key set here applies exactly as if it were set through
                // entity.
                modelBuilder.Entity<BoxTrustRequest>()
                    .HasKey(b => b.BoxTrustRequestsId);

                // The unique index on DeviceId allows one trust request per device; inserting a
                // second request for the same device fails in SaveChanges.
                modelBuilder.Entity<BoxTrustRequest>().HasIndex(a => a.DeviceId)
                .IsUnique();

                // No OnDelete is given, so EF's default depends on UserId: Cascade when it is
                // non-nullable, ClientSetNull when it is nullable.
                entity.HasOne(a => a.User)
                    .WithMany(b => b.BoxTrustRequests)
                    .HasForeignKey(b => b.UserId);
            });

            // HubFlowProjects require ApplicationId, DisplayName, IsActive and LastUpdated;
            // LastActivated is an optional datetime.
            modelBuilder.Entity<HubFlowProject>(entity =>
            {
                entity.HasKey(e => e.HubFlowProjectId);

                entity.Property(e => e.HubFlowProjectId).HasColumnName("HubFlowProjectID");

                entity.Property(e => e.ApplicationId).HasColumnName("ApplicationID").IsRequired();

                entity.Property(e => e.DisplayName).HasColumnName("DisplayName").IsRequired();

                // The unique index on ApplicationId allows one project per application ID;
                // inserting a duplicate fails in SaveChanges.
                entity.HasIndex(e => e.ApplicationId).IsUnique();

                entity.Property(e => e.IsActive).HasColumnName("IsActive").IsRequired();

                entity.Property(e => e.LastUpdatedByUserGroupId).HasColumnName("LastUpdatedByUserGroupID");

                // SetNull keeps the project when the user group that last updated it is deleted
                // and clears LastUpdatedByUserGroupID.
                entity.HasOne(a => a.LastUpdatedByUserGroup)
                    .WithMany(b => b.LastUpdatedHubFlowProjects)
                    .HasForeignKey(b => b.LastUpdatedByUserGroupId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_HubFlowProjects_LastUpdatedByUserGroup");

                entity.Property(e => e.LastUpdated).HasColumnType("datetime").HasColumnName("LastUpdated").IsRequired();

                entity.Property(e => e.LastActivated).HasColumnType("datetime").HasColumnName("LastActivated");

            });

            // Join rows sharing a flow project with a user group; they cascade from both the
            // project and the group, so deleting either removes the sharing rows.
            modelBuilder.Entity<UserGroupHubFlowProject>(entity =>
            {
                entity.HasKey(e => e.UserGroupHubFlowProjectId);

                entity.Property(e => e.UserGroupHubFlowProjectId).HasColumnName("UserGroupHubFlowProjectID");

                entity.Property(e => e.HubFlowProjectId).HasColumnName("HubFlowProjectID").IsRequired();

                entity.HasOne(a => a.HubFlowProject)
                    .WithMany(b => b.UserGroupHubFlowProjects)
                    .HasForeignKey(b => b.HubFlowProjectId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_UserGroupHubFlowProjects_HubFlowProjects");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID").IsRequired();

                entity.HasOne(a => a.UserGroup)
                    .WithMany(b => b.UserGroupHubFlowProjects)
                    .HasForeignKey(b => b.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_UserGroupHubFlowProjects_UserGroups");
            });

            // Link projects require a unique ApplicationId and a DisplayName, and may reference a
            // file blob head as their source and hold a Thumbnail.
            modelBuilder.Entity<ObdenixLinkProject>(entity =>
            {
                entity.HasKey(e => e.ObdenixLinkProjectId);

                entity.Property(e => e.ObdenixLinkProjectId).HasColumnName("ObdenixLinkProjectID");

                entity.Property(e => e.ApplicationId).HasColumnName("ApplicationID").IsRequired();

                entity.Property(e => e.DisplayName).HasColumnName("DisplayName").IsRequired();

                entity.HasIndex(e => e.ApplicationId).IsUnique();

                entity.Property(e => e.SourceBlobHeadId).HasColumnName("SourceBlobHeadID");

                // SetNull keeps the project when its source blob head is deleted and clears
                // SourceBlobHeadID.
                entity.HasOne(a => a.SourceBlobHead)
                    .WithMany()
                    .HasForeignKey(b => b.SourceBlobHeadId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_ObdenixLinkProjects_SourceBlobHead");

                entity.Property(e => e.Thumbnail).HasColumnName("Thumbnail");

                entity.Property(e => e.LastUpdatedByUserGroupId).HasColumnName("LastUpdatedByUserGroupID");

                // As with flow projects, deleting the last-updating user group clears
                // LastUpdatedByUserGroupID instead of removing the project.
                entity.HasOne(a => a.LastUpdatedByUserGroup)
                    .WithMany(b => b.LastUpdatedObdenixLinkProjects)
                    .HasForeignKey(b => b.LastUpdatedByUserGroupId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_ObdenixLinkProjects_LastUpdatedByUserGroup");

                entity.Property(e => e.LastUpdated).HasColumnType("datetime").HasColumnName("LastUpdated").IsRequired();
            });

            // Link instances belong to a link project and are deleted with it; CreatedAt is filled
            // by getdate() and LastActivated has no default.
            modelBuilder.Entity<ObdenixLinkInstance>(entity =>
            {
                entity.HasKey(e => e.ObdenixLinkInstanceId);

                entity.Property(e => e.ObdenixLinkInstanceId).HasColumnName("ObdenixLinkInstanceID");

                entity.Property(e => e.ObdenixLinkProjectId).HasColumnName("ObdenixLinkProjectID").IsRequired();

                // InstanceId is required, at most 40 characters, and unique across all instances
                // through the index below.
                entity.Property(e => e.InstanceId).HasColumnName("InstanceID").IsRequired().HasMaxLength(40);

                entity.HasIndex(e => e.InstanceId).IsUnique();

                entity.Property(e => e.IsActive).HasColumnName("IsActive").IsRequired();

                entity.Property(e => e.CreatedAt).HasColumnType("datetime").HasDefaultValueSql("(getdate())");

                entity.Property(e => e.LastActivated).HasColumnType("datetime").HasColumnName("LastActivated");

                // AccessCode allows at most 5 characters; a longer value is rejected by SQL
                // Server.
                entity.Property(e => e.AccessCode).HasColumnName("AccessCode").HasMaxLength(5);

                // Deleting a project cascades to its instances and from there to their client
                // connections and instance variables, which both cascade from the instance.
                entity.HasOne(a => a.ObdenixLinkProject)
                    .WithMany(b => b.ObdenixLinkInstances)
                    .HasForeignKey(b => b.ObdenixLinkProjectId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_ObdenixLinkInstances_ObdenixLinkProjects");

            });

            // Join rows sharing a link project with a user group; they are removed when either the
            // project or the group is deleted.
            modelBuilder.Entity<UserGroupObdenixLinkProject>(entity =>
            {
                entity.HasKey(e => e.UserGroupObdenixLinkProjectId);

                entity.Property(e => e.UserGroupObdenixLinkProjectId).HasColumnName("UserGroupObdenixLinkProjectID");

                entity.Property(e => e.ObdenixLinkProjectId).HasColumnName("ObdenixLinkProjectID").IsRequired();

                entity.HasOne(a => a.ObdenixLinkProject)
                    .WithMany(b => b.UserGroupObdenixLinkProjects)
                    .HasForeignKey(b => b.ObdenixLinkProjectId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_UserGroupObdenixLinkProjects_ObdenixLinkProjects");

                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupID").IsRequired();

                entity.HasOne(a => a.UserGroup)
                    .WithMany(b => b.UserGroupObdenixLinkProjects)
                    .HasForeignKey(b => b.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_UserGroupObdenixLinkProjects_UserGroups");
            });

            // User tokens belong to a user and are deleted with it. TokenKey is required, at most
            // 64 characters and unique; LastIpAddress allows 64 and LastUserAgent 512.
            modelBuilder.Entity<ObdenixLinkUserToken>(entity =>
            {
                entity.HasKey(e => e.ObdenixLinkUserTokenId);

                entity.Property(e => e.ObdenixLinkUserTokenId).HasColumnName("ObdenixLinkUserTokenID");

                entity.Property(e => e.UserId).HasColumnName("UserID").IsRequired();

                entity.Property(e => e.TokenKey).IsRequired().HasMaxLength(64);
                entity.Property(e => e.LastIpAddress).HasMaxLength(64);
                entity.Property(e => e.LastUserAgent).HasMaxLength(512);

                // CreatedAt and LastSeen use getutcdate(), so they hold UTC, while the getdate()
                // defaults elsewhere in this model hold the server's local time; comparing the two
                // needs a conversion.
                entity.Property(e => e.CreatedAt)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.LastSeen)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getutcdate())");

                entity.HasIndex(e => e.TokenKey)
                    .IsUnique()
                    .HasDatabaseName("UX_ObdenixLinkUserTokens_TokenKey");

                // The index on UserID is not unique, so a user can have several tokens.
                entity.HasIndex(e => e.UserId)
                    .HasDatabaseName("IX_ObdenixLinkUserTokens_UserID");

                entity.HasOne(a => a.User)
                    .WithMany(b => b.ObdenixLinkUserTokens)
                    .HasForeignKey(b => b.UserId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_ObdenixLinkUserTokens_Users");
            });

            // Client connections record a device connecting to a link instance; ConnectedAt is
            // filled by getutcdate() and DisconnectedAt has no default.
            modelBuilder.Entity<ObdenixLinkClientConnection>(entity =>
            {
                entity.HasKey(e => e.ObdenixLinkClientConnectionId);

                entity.Property(e => e.ObdenixLinkClientConnectionId).HasColumnName("ObdenixLinkClientConnectionID");
                entity.Property(e => e.ObdenixLinkInstanceId).HasColumnName("ObdenixLinkInstanceID").IsRequired();
                entity.Property(e => e.ObdenixLinkDeviceId).HasColumnName("ObdenixLinkDeviceID").IsRequired();

                entity.Property(e => e.ConnectedAt)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.DisconnectedAt)
                    .HasColumnType("datetime");

                // OpenSessions starts at 0 and WasDenied at false, both equal to their CLR
                // defaults, so new rows get these values whether or not EF sends them.
                entity.Property(e => e.OpenSessions)
                    .HasDefaultValue(0);

                entity.Property(e => e.WasDenied)
                    .HasDefaultValue(false);

                entity.Property(e => e.UserId).HasColumnName("UserID");

                // The user link is optional and uses SetNull, so deleting a user keeps its
                // connection rows with UserID cleared.
                entity.HasOne(a => a.User)
                    .WithMany()
                    .HasForeignKey(b => b.UserId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_ObdenixLinkClientConnections_Users");

                entity.HasOne(a => a.ObdenixLinkInstance)
                    .WithMany(b => b.ObdenixLinkClientConnections)
                    .HasForeignKey(b => b.ObdenixLinkInstanceId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_ObdenixLinkClientConnections_ObdenixLinkInstances");

                // Deleting a device removes its connection rows, and deleting an instance does the
                // same through the relationship above.
                entity.HasOne(a => a.ObdenixLinkDevice)
                    .WithMany()
                    .HasForeignKey(b => b.ObdenixLinkDeviceId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_ObdenixLinkClientConnections_ObdenixLinkDevices");

                // The index on (ObdenixLinkInstanceID, ConnectedAt) lets queries that filter by
                // instance and range over or sort by ConnectedAt use the index.
                entity.HasIndex(e => new { e.ObdenixLinkInstanceId, e.ConnectedAt })
                    .HasDatabaseName("IX_ObdenixLinkClientConnections_Instance_ConnectedAt");

                // The unique index on (instance, device) allows one row per device per instance:
                // when a device connects to the same instance again, the code has to update its
                // existing row, because inserting a second row for that pair fails.
                entity.HasIndex(e => new { e.ObdenixLinkInstanceId, e.ObdenixLinkDeviceId })
                    .IsUnique()
                    .HasDatabaseName("UX_ObdenixLinkClientConnections_Instance_DeviceID");
            });

            // Link devices require DeviceKey (64 characters) and PairingCode (16); IsLicensed
            // defaults to false, LicensedAt has no default, and FirstSeen and LastSeen are filled
            // in UTC by getutcdate().
            modelBuilder.Entity<ObdenixLinkDevice>(entity =>
            {
                entity.HasKey(e => e.ObdenixLinkDeviceId);

                entity.Property(e => e.ObdenixLinkDeviceId).HasColumnName("ObdenixLinkDeviceID");

                entity.Property(e => e.DeviceKey).IsRequired().HasMaxLength(64);
                entity.Property(e => e.PairingCode).IsRequired().HasMaxLength(16);
                entity.Property(e => e.Name).HasMaxLength(200);
                entity.Property(e => e.LastIpAddress).HasMaxLength(64);
                entity.Property(e => e.LastUserAgent).HasMaxLength(512);

                entity.Property(e => e.IsLicensed)
                    .HasDefaultValue(false);

                entity.Property(e => e.LicensedAt)
                    .HasColumnType("datetime");

                entity.Property(e => e.FirstSeen)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getutcdate())");

                entity.Property(e => e.LastSeen)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getutcdate())");

                // DeviceKey and PairingCode are each unique, so no two devices can share either
                // value.
                entity.HasIndex(e => e.DeviceKey)
                    .IsUnique()
                    .HasDatabaseName("UX_ObdenixLinkDevices_DeviceKey");

                entity.HasIndex(e => e.PairingCode)
                    .IsUnique()
                    .HasDatabaseName("UX_ObdenixLinkDevices_PairingCode");
            });

            // Instance variables store a required Name of up to 200 characters and a Value with no
            // limit set, per instance; UpdatedAt is filled in UTC.
            modelBuilder.Entity<ObdenixLinkInstanceVariable>(entity =>
            {
                entity.HasKey(e => e.ObdenixLinkInstanceVariableId);

                entity.Property(e => e.ObdenixLinkInstanceVariableId).HasColumnName("ObdenixLinkInstanceVariableID");

                entity.Property(e => e.ObdenixLinkInstanceId).HasColumnName("ObdenixLinkInstanceID").IsRequired();

                entity.Property(e => e.Name).HasMaxLength(200).IsRequired();

                entity.Property(e => e.Value);

                entity.Property(e => e.UpdatedAt)
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("(getutcdate())");

                // The unique index on (instance, Name) allows each name once per instance:
                // instance 3 can hold "speed" once, and instance 4 can hold its own "speed".
                entity.HasIndex(e => new { e.ObdenixLinkInstanceId, e.Name })
                    .IsUnique()
                    .HasDatabaseName("UX_ObdenixLinkInstanceVariables_Instance_Name");

                // Variables are deleted with their instance.
                entity.HasOne(a => a.ObdenixLinkInstance)
                    .WithMany(b => b.ObdenixLinkInstanceVariables)
                    .HasForeignKey(b => b.ObdenixLinkInstanceId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_ObdenixLinkInstanceVariables_ObdenixLinkInstances");
            });

            // Flows require Name, ProjectFlowId and HubFlowProjectId and are deleted with their
            // project; LastStarted has no default.
            modelBuilder.Entity<HubFlow>(entity =>
            {
                entity.HasKey(e => e.HubFlowId);

                entity.Property(e => e.HubFlowId).HasColumnName("HubFlowID");

                entity.Property(e => e.Name).HasColumnName("Name").IsRequired();

                entity.Property(e => e.LastStarted).HasColumnName("LastStarted");

                entity.Property(e => e.ProjectFlowId).HasColumnName("ProjectFlowID").IsRequired();

                entity.Property(e => e.HubFlowProjectId).HasColumnName("HubFlowProjectID").IsRequired();

                entity.HasOne(a => a.HubFlowProject)
                    .WithMany(b => b.HubFlows)
                    .HasForeignKey(b => b.HubFlowProjectId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_HubFlows_HubFlowProjects");
            });

            // Flow output lists belong to a flow and require DataName.
            modelBuilder.Entity<HubFlowOutputList>(entity =>
            {
                entity.HasKey(e => e.HubFlowOutputListId);

                entity.Property(e => e.HubFlowOutputListId).HasColumnName("HubFlowOutputListID");

                // DbObjectName is a computed column: object_name() on OutputListDBObjectID returns
                // the name of that database object, or NULL if it does not exist. EF never writes
                // it and reads it back after insert and update.
                entity.Property(e => e.DbObjectName)
                    .HasMaxLength(128)
                    .HasComputedColumnSql("(object_name([OutputListDBObjectID]))");
                    
                entity.Property(e => e.OutputListDbObjectId).HasColumnName("OutputListDBObjectID");

                // OutputListDBObjectName is a separate stored column of up to 250 characters and
                // is not derived from the computed DbObjectName.
                entity.Property(e => e.OutputListDbObjectName)
                    
                    .HasMaxLength(250)
                    .HasColumnName("OutputListDBObjectName");

                entity.Property(e => e.DataName).HasColumnName("DataName").IsRequired();

                entity.Property(e => e.HubFlowId).HasColumnName("HubFlowID");

                // No OnDelete is given, so EF's default depends on HubFlowID: Cascade when it is
                // non-nullable, ClientSetNull when it is nullable.
                entity.HasOne(a => a.HubFlow)
                    .WithMany(b => b.HubFlowOutputLists)
                    .HasForeignKey(b => b.HubFlowId)
                    .HasConstraintName("FK_HubFlowOutputLists_HubFlows");
            });

            // Per-user settings for an output list; both links use ClientSetNull with no inverse
            // collection, so the settings must be removed before their list or user can be
            // deleted.
            modelBuilder.Entity<HubFlowOutputListUserSettings>(entity =>
            {
                entity.HasKey(e => e.HubFlowOutputListUserSettingId);

                entity.Property(e => e.HubFlowOutputListUserSettingId)
                    .HasColumnName("HubFlowOutputListUserSettingID");

                entity.HasOne(d => d.HubFlowOutputList)
                    .WithMany()
                    .HasForeignKey(d => d.HubFlowOutputListId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_HubFlowOutputListUserSettings_HubFlowOutputLists");

                entity.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_HubFlowOutputListUserSettings_Users");
            });

            // Per-user column settings for an output list, linked the same way as the output list
            // user settings above.
            modelBuilder.Entity<HubFlowOutputListColumnUserSettings>(entity =>
            {
                entity.HasKey(e => e.HubFlowOutputListColumnUserSettingId);

                entity.Property(e => e.HubFlowOutputListColumnUserSettingId)
                    .HasColumnName("HubFlowOutputListColumnUserSettingID");


                entity.HasOne(d => d.HubFlowOutputList)
                    .WithMany()
                    .HasForeignKey(d => d.HubFlowOutputListId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_HubFlowOutputListColumnUserSettings_HubFlowOutputLists");

                entity.HasOne(d => d.User)
                    .WithMany()
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.ClientSetNull)
                    .HasConstraintName("FK_HubFlowOutputListColumnUserSettings_Users");
            });

            // Stores, per user and flow, the last trigger function used, with
            // LastUsedTriggerFunctionName up to 500 characters.
            modelBuilder.Entity<HubFlowTriggerUserPreference>(entity =>
            {
                entity.HasKey(e => e.HubFlowTriggerUserPreferenceId);

                entity.Property(e => e.HubFlowTriggerUserPreferenceId)
                    .HasColumnName("HubFlowTriggerUserPreferenceID");

                entity.Property(e => e.UserId)
                    .IsRequired()
                    .HasColumnName("UserID");

                entity.Property(e => e.HubFlowId).IsRequired().HasColumnName("HubFlowID");

                entity.Property(e => e.LastUsedTriggerFunctionName)
                    .HasMaxLength(500);

                // The alternate key creates the unique constraint
                // UQ_HubFlowTriggerUserPreferences_UserID_HubFlowID, so each user has one
                // preference per flow. EF treats alternate-key properties as read-only once saved,
                // so moving a preference to another user or flow means deleting the row and adding
                // a new one.
                entity.HasAlternateKey(e => new { e.UserId, e.HubFlowId })
                    .HasName("UQ_HubFlowTriggerUserPreferences_UserID_HubFlowID");
                
                // Deleting the user or the flow removes their trigger preferences.
                entity.HasOne(d => d.User)
                    .WithMany(p => p.HubFlowTriggerUserPreferences)
                    .HasForeignKey(d => d.UserId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_HubFlowTriggerUserPreferences_Users");

                entity.HasOne(d => d.HubFlow)
                    .WithMany(p => p.HubFlowTriggerUserPreferences)
                    .HasForeignKey(d => d.HubFlowId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_HubFlowTriggerUserPreferences_HubFlows");
            });
            
            // Blob heads describe a file or directory entry with required FileType, Filename,
            // Path, Size and IsDirectory; both times are filled by getdate() when left at their
            // CLR default.
            modelBuilder.Entity<FileManagementBlobHead>(entity =>
            {
                entity.HasKey(e => e.FileManagementBlobHeadId);
                entity.Property(e => e.FileManagementBlobHeadId).HasColumnName("FileManagementBlobHeadID");
                
                entity.Property(e => e.FileType).IsRequired();
                entity.Property(e => e.Filename).IsRequired();
                entity.Property(e => e.Path).IsRequired();
                entity.Property(e => e.Size).IsRequired();
                entity.Property(e => e.IsDirectory).IsRequired();
                entity.Property(e => e.CreatedTime)
                    .HasColumnType("datetime")
                    .IsRequired()
                    .HasDefaultValueSql("(getdate())");
                entity.Property(e => e.LastModifiedTime)
                    .HasColumnType("datetime")
                    .IsRequired()
                    .HasDefaultValueSql("(getdate())");
            });

            // Each blob is one version of a head, timestamped by Version with getdate() when left
            // at its CLR default; ContentHash, IsActive, User and Size are required.
            modelBuilder.Entity<FileManagementBlob>(entity =>
            {
                entity.HasKey(e => e.FileManagementBlobId);
                entity.Property(e => e.FileManagementBlobId).HasColumnName("FileManagementBlobID");
                entity.Property(e => e.Version)
                    .HasColumnType("datetime")
                    .IsRequired()
                    .HasDefaultValueSql("getdate()");
                entity.Property(e => e.ContentHash).IsRequired();
                entity.Property(e => e.FileManagementBlobHeadId)
                    .IsRequired().HasColumnName("FileManagementBlobHeadID");
                // Deleting a head deletes all its versions.
                entity.HasOne(e => e.Head)
                    .WithMany(h => h.Versions)
                    .HasForeignKey(e => e.FileManagementBlobHeadId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_FileManagementBlobs_FileManagementBlobHeads");
                entity.Property(e => e.IsActive).IsRequired();
                // User is mapped as a scalar column here, not as a navigation to the user entity.
                entity.Property(e => e.User).IsRequired();
                entity.Property(e => e.Size).IsRequired();
            });

            // Access rights grant a user group an AccessRights value on a blob head; they are
            // removed when either the head or the group is deleted.
            modelBuilder.Entity<FileManagementUserGroupAccessRight>(entity =>
            {
                entity.HasKey(e => e.FileManagementUserGroupAccessRightId);
                entity.Property(e => e.FileManagementUserGroupAccessRightId)
                    .HasColumnName("FileManagementUserGroupAccessRightID");
                entity.Property(e => e.FileManagementBlobHeadId)
                    .IsRequired()
                    .HasColumnName("FileManagementBlobHeadID");

                entity.HasOne(e => e.BlobHead)
                    .WithMany(b => b.AccessRights)
                    .HasForeignKey(e => e.FileManagementBlobHeadId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_FileManagementUserGroupAccessRights_FileManagementBlobHeads");

                entity.Property(e => e.UserGroupId)
                    .HasColumnName("UserGroupID")
                    .IsRequired();
                entity.HasOne(e => e.UserGroup)
                    .WithMany(b => b.FileManagementAccessRights)
                    .HasForeignKey(e => e.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_FileManagementUserGroupAccessRights_UserGroups");
                
                entity.Property(e => e.AccessRights).IsRequired();
            });

            // A scheduled app upload ties one box to a blob head within a box group; its DateTime
            // defaults to getdate().
            modelBuilder.Entity<BoxScheduledAppUpload>(entity =>
            {
                entity.HasKey(e => e.BoxScheduledAppUploadId);
                entity.Property(e => e.BoxScheduledAppUploadId).HasColumnName("BoxScheduledAppUploadID");
                
                entity.Property(e => e.BoxId).HasColumnName("BoxID").IsRequired();
                // One-to-one with Box: the unique foreign key BoxID sits on the upload, so a box
                // has at most one scheduled upload, and it is deleted with the box.
                entity.HasOne(e => e.Box)
                    .WithOne(e => e.BoxScheduledAppUpload)
                    .HasForeignKey<BoxScheduledAppUpload>(e => e.BoxId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxScheduledAppUploads_Boxes");

                entity.Property(e => e.FileManagementBlobHeadId).HasColumnName("FileManagementBlobHeadID").IsRequired();
                // A blob head or box group can have many scheduled uploads; deleting either
                // removes them.
                entity.HasOne(e => e.FileManagementBlobHead)
                    .WithMany(h => h.BoxScheduledAppUploads)
                    .HasForeignKey(e => e.FileManagementBlobHeadId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxScheduledAppUploads_FileManagementBlobHeads");

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID").IsRequired();
                entity.HasOne(e => e.BoxGroup)
                    .WithMany(b => b.BoxScheduledAppUploads)
                    .HasForeignKey(e => e.BoxGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxScheduledAppUploads_BoxGroups");
                
                // IsRequired(false) makes UploadDefinedVariables a nullable column.
                entity.Property(e => e.UploadDefinedVariables).IsRequired(false);
                
                entity.Property(e => e.DateTime).HasColumnType("datetime")
                    .IsRequired()
                    .HasDefaultValueSql("(getdate())");
            });

            // A box group has at most one group application, deleted with the group; it references
            // a blob head, is deleted with that head too, and requires UpdatePending.
            modelBuilder.Entity<BoxGroupApplication>(entity =>
            {
                entity.HasKey(e => e.BoxGroupAppUploadId);
                entity.Property(e => e.BoxGroupAppUploadId).HasColumnName("BoxGroupAppUploadID");

                entity.Property(e => e.BoxGroupId).HasColumnName("BoxGroupID").IsRequired();
                entity.HasOne(e => e.BoxGroup)
                    .WithOne(e => e.BoxGroupApplication)
                    .HasForeignKey<BoxGroupApplication>(e => e.BoxGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxGroupAppUploads_Boxes");

                entity.Property(e => e.FileManagementBlobHeadId).HasColumnName("FileManagementBlobHeadID").IsRequired();
                entity.HasOne(e => e.FileManagementBlobHead)
                    .WithMany(h => h.BoxGroupApplications)
                    .HasForeignKey(e => e.FileManagementBlobHeadId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_BoxGroupAppUploads_FileManagementBlobHeads");

                entity.Property(e => e.UpdatePending).IsRequired();
            });

            // OAuth tokens per user group: Token and Scope are required nvarchar(max), ClientId is
            // required up to 255 characters, ExpiresAt is required, CreatedAt defaults to
            // GETDATE(), IsRevoked defaults to false and ReplacedByToken is optional.
            modelBuilder.Entity<McpOauthToken>(entity =>
            {
                entity.ToTable("McpOauthTokens");
                entity.HasKey(e => e.McpOauthTokenId);
                entity.Property(e => e.McpOauthTokenId).HasColumnName("McpOauthTokenId");
                entity.Property(e => e.Token).IsRequired().HasMaxLength(int.MaxValue);
                entity.Property(e => e.Scope).IsRequired().HasMaxLength(int.MaxValue);
                entity.Property(e => e.ClientId).IsRequired().HasMaxLength(255);
                entity.Property(e => e.UserGroupId).HasColumnName("UserGroupId").IsRequired();
                entity.Property(e => e.ExpiresAt).HasColumnType("datetime").IsRequired();
                entity.Property(e => e.CreatedAt).IsRequired().HasColumnType("datetime").HasDefaultValueSql("GETDATE()");
                entity.Property(e => e.IsRevoked).IsRequired().HasDefaultValue(false);
                entity.Property(e => e.ReplacedByToken).HasMaxLength(int.MaxValue);
                // Deleting a user group removes its tokens; no inverse collection is configured on
                // the group.
                entity.HasOne(e => e.UserGroup)
                    .WithMany()
                    .HasForeignKey(e => e.UserGroupId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_McpOauthTokens_UserGroups");
            });

            // OAuth clients are keyed by the string ClientId of up to 255 characters; EF generates
            // no values for string keys, so the caller must supply it.
            modelBuilder.Entity<McpOauthClient>(entity =>
            {
                entity.ToTable("McpOauthClients");
                entity.HasKey(e => e.ClientId);
                entity.Property(e => e.ClientId).IsRequired().HasMaxLength(255);
                entity.Property(e => e.ClientSecret).HasMaxLength(int.MaxValue);
                entity.Property(e => e.CreatedAt).IsRequired().HasColumnType("datetime").HasDefaultValueSql("GETDATE()");
                entity.Property(e => e.ExpiresAt).HasColumnType("datetime");
                entity.Property(e => e.RedirectUris).HasMaxLength(int.MaxValue);
                // When TokenEndpointAuthMethod is null on insert, EF omits it and the database
                // stores "none"; any other value is sent as given.
                entity.Property(e => e.TokenEndpointAuthMethod).IsRequired().HasMaxLength(50).HasDefaultValue("none");
                entity.Property(e => e.GrantTypes).IsRequired().HasMaxLength(int.MaxValue);
                entity.Property(e => e.ResponseTypes).IsRequired().HasMaxLength(int.MaxValue);
                entity.Property(e => e.ClientName).HasMaxLength(int.MaxValue);
                entity.Property(e => e.ClientUri).HasMaxLength(int.MaxValue);
                entity.Property(e => e.Scope).HasMaxLength(int.MaxValue);
            });

            // A variable has at most one data exchange config, with the unique foreign key on the
            // config; the config is deleted with the variable.
            modelBuilder.Entity<MqttDataExchangeVariableConfig>(entity =>
            {
                entity.HasKey(e => e.MqttDataExchangeVariableConfigId);

                entity.Property(e => e.MqttDataExchangeVariableConfigId).HasColumnName("MqttDataExchangeVariableConfigID");

                entity.Property(e => e.MqttVariableId)
                    .HasColumnName("MqttVariableID");

                entity.HasOne(d => d.MqttVariable)
                    .WithOne(p => p.MqttDataExchangeConfig)
                    .HasForeignKey<MqttDataExchangeVariableConfig>(d => d.MqttVariableId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_MqttDataExchangeVariableConfigs_MqttVariables");
            });

            // A shared variable list has at most one data exchange config, deleted with the list.
            modelBuilder.Entity<MqttDataExchangeListConfig>(entity =>
            {
                entity.HasKey(e => e.MqttDataExchangeListConfigId);

                entity.Property(e => e.MqttDataExchangeListConfigId).HasColumnName("MqttDataExchangeListConfigID");

                entity.Property(e => e.SharedVariableListId)
                    .HasColumnName("SharedVariableListID");
                entity.HasOne(d => d.SharedVariableList)
                    .WithOne(p => p.MqttDataExchangeConfig)
                    .HasForeignKey<MqttDataExchangeListConfig>(d => d.SharedVariableListId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired()
                    .HasConstraintName("FK_MqttDataExchangeListConfigs_SharedVariableLists");
            });

            // Each converter is created once and the same instance is assigned to every property
            // it applies to.
            var stringEncryptionConverter = new Converters.StringEncryptionConverter(null);
            var byteArrayEncryptionConverter = new Converters.ByteArrayEncryptionConverter(null);
            var stringReplaceEncryptionConverter = new Converters.StringReplaceBase64EncryptionConverter(null);

            // GetEntityTypes returns every entity type in the model at this point, including those
            // configured above and any found through navigations.
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var property in entityType.GetProperties())
                {
                    // Properties named Discriminator are skipped by name before any type check.
                    if (property.Name != "Discriminator")
                    {
                        // Shadow properties, such as the SharedVariableListPermissionsID key, have
                        // no PropertyInfo and so carry no attributes to check.
                        if (property.ClrType == typeof(string) && property.PropertyInfo != null)
                        {
                            // The false argument reads only attributes declared on the property
                            // itself, not ones inherited from a base class property.
                            if (property.PropertyInfo.GetCustomAttributes(typeof(Common.Attributes.EncryptedAttribute), false).Length != 0)
                            {
                                //Wenn es schon einen defaultconverter gibt muss ein Anderer her. Für base64 encoding muss es einen anderen Converter geben.
                                if (property.GetValueConverter() != null)
                                {
                                    // SetValueConverter overwrites the converter set earlier, for
                                    // example the Base64 conversion on Box.Password or
                                    // UserGroupBox.Password if those carry the attribute; the two
                                    // are not chained.
                                    property.SetValueConverter(stringReplaceEncryptionConverter);
                                }
                                else
                                {
                                    // A marked string without an earlier converter gets the plain
                                    // string encryption converter.
                                    property.SetValueConverter(stringEncryptionConverter);

                                }

                            }
                        }
                        else if (property.ClrType == typeof(byte[]) && property.PropertyInfo != null)
                        {
                            // Marked byte[] properties get the byte array converter whether or not
                            // they already had a converter.
                            if (property.PropertyInfo.GetCustomAttributes(typeof(Common.Attributes.EncryptedAttribute), false).Length != 0)
                            {
                                property.SetValueConverter(byteArrayEncryptionConverter);
                            }
                        }
                    }
                }
            }
        }
    }
}
