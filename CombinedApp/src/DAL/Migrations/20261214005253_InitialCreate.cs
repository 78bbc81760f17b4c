/*
 * Builds the app's whole local SQLite schema in Up and removes it again in Down. Up creates 23
 * tables. Twenty are keyed by an auto-incremented integer Id, Bookmarks and Notes by a text
 * UniqueId, and Packages by an auto-incremented PackageId. Only the last two tables created have
 * foreign keys: Packages points at ActiveSites and AppSites, and PackageRows points at Packages.
 * Those principal tables must exist first, so Up ends with the dependent tables and their indexes,
 * and Down drops the tables in reverse dependency order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CombinedApp.DAL.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each Column call names its SQLite storage type explicitly: int and bool become
            // INTEGER, string, DateTime and DateTimeOffset become TEXT, and double becomes REAL.
            // The Sqlite:Autoincrement annotation adds AUTOINCREMENT to the key, so SQLite hands
            // out ever-rising ids and does not reuse the ids of deleted rows.
            migrationBuilder.CreateTable(
                name: "ActiveSites",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OrganisationName = table.Column<string>(type: "TEXT", nullable: true),
                    MasterKey = table.Column<string>(type: "TEXT", nullable: true),
                    OrgMasterKey = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActiveSites", x => x.Id);
                });

            // AgeRanges has the same shape as Genders, Grades, LevelsOfCare, PracticeAreas,
            // Professions and ProfileTypes: an auto-incremented Id and a nullable Title, and
            // nothing else.
            migrationBuilder.CreateTable(
                name: "AgeRanges",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AgeRanges", x => x.Id);
                });

            // AppSites is one of the two tables that Packages references, through AppSiteId.
            // IsActive is a non-null bool stored as INTEGER. Latitude and Longitude are nullable
            // REAL, so a site row can exist without a position.
            migrationBuilder.CreateTable(
                name: "AppSites",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OrganisationName = table.Column<string>(type: "TEXT", nullable: true),
                    MasterKey = table.Column<string>(type: "TEXT", nullable: true),
                    OrganisationMasterKey = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    MedicalDevicePin = table.Column<string>(type: "TEXT", nullable: true),
                    Latitude = table.Column<double>(type: "REAL", nullable: true),
                    Longitude = table.Column<double>(type: "REAL", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppSites", x => x.Id);
                });

            // Bookmarks has no generated key. UniqueId is non-null TEXT that must be supplied on
            // insert, and a second row with the same UniqueId breaks the primary key. PackageId
            // and GuideId are plain integers with no foreign key to Packages. Created is a
            // non-null DateTime written as TEXT, and Order is nullable, so a bookmark may have no
            // position.
            migrationBuilder.CreateTable(
                name: "Bookmarks",
                columns: table => new
                {
                    UniqueId = table.Column<string>(type: "TEXT", nullable: false),
                    PackageId = table.Column<int>(type: "INTEGER", nullable: false),
                    GuideId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Bookmarks", x => x.UniqueId);
                });

            // The Packages table created later has a Calculators column that is plain TEXT with no
            // foreign key to this table, so the database does not tie the two together.
            migrationBuilder.CreateTable(
                name: "Calculators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Calculators", x => x.Id);
                });

            // Categories, CategoryServiceTypes and CategorySpecialities hold parent ids
            // (ProfileTypeId, CategoryId) as non-null integers but declare no foreign keys. The
            // database therefore accepts ids that match no row, and deleting a parent row removes
            // nothing here.
            migrationBuilder.CreateTable(
                name: "Categories",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Categories", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CategoryServiceTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CategoryId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CategoryServiceTypes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CategorySpecialities",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CategoryId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CategorySpecialities", x => x.Id);
                });

            // ValidLevelOfCareIds is one nullable TEXT column with no foreign key, so the database
            // cannot check the ids it holds against LevelsOfCare.
            migrationBuilder.CreateTable(
                name: "Delegations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    ValidLevelOfCareIds = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Delegations", x => x.Id);
                });

            // Created is a non-null DateTimeOffset kept as TEXT. The maxLength values (40, 2, 2,
            // 140) are recorded for EF Core, but the column type stays plain TEXT and SQLite does
            // not enforce length on TEXT, so the database itself stores longer strings.
            migrationBuilder.CreateTable(
                name: "Events",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    ShortCode = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    MessageType = table.Column<string>(type: "TEXT", maxLength: 2, nullable: true),
                    MessageAction = table.Column<string>(type: "TEXT", maxLength: 2, nullable: true),
                    Summary = table.Column<string>(type: "TEXT", maxLength: 140, nullable: true),
                    Content = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Events", x => x.Id);
                });

            // IsComplete, IsFailed, MaxEventId and AttemptCount are non-null. Each insert writes a
            // value for them, which is false or 0 when the property is left at its default. Every
            // text column here, including SourceUrl and TargetFile, may be null.
            migrationBuilder.CreateTable(
                name: "FileDownloads",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Shortcode = table.Column<string>(type: "TEXT", nullable: true),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                    TargetFile = table.Column<string>(type: "TEXT", nullable: true),
                    IsComplete = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFailed = table.Column<bool>(type: "INTEGER", nullable: false),
                    EventMessageType = table.Column<string>(type: "TEXT", nullable: true),
                    MaxEventId = table.Column<int>(type: "INTEGER", nullable: false),
                    AttemptCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ErrorDetails = table.Column<string>(type: "TEXT", nullable: true),
                    UnzipPath = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FileDownloads", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Genders",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Genders", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Grades",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Grades", x => x.Id);
                });

            // The table is named Institutiona. Its primary key name and the matching DropTable in
            // Down use that exact spelling, so renaming the table in only one of these places
            // would leave Down pointing at a table that does not exist.
            migrationBuilder.CreateTable(
                name: "Institutiona",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    MasterKey = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Institutiona", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LevelsOfCare",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LevelsOfCare", x => x.Id);
                });

            // Only Id, ModelType and RowId are non-null in Metrics. Lat and Lng are nullable REAL,
            // and every other column may be left null.
            migrationBuilder.CreateTable(
                name: "Metrics",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ModelType = table.Column<int>(type: "INTEGER", nullable: false),
                    ObjectId = table.Column<string>(type: "TEXT", nullable: true),
                    Os = table.Column<string>(type: "TEXT", nullable: true),
                    RowId = table.Column<int>(type: "INTEGER", nullable: false),
                    Fpid = table.Column<string>(type: "TEXT", nullable: true),
                    Lat = table.Column<double>(type: "REAL", nullable: true),
                    Lng = table.Column<double>(type: "REAL", nullable: true),
                    Childids = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceId = table.Column<int>(type: "INTEGER", nullable: true),
                    MetricTypeId = table.Column<int>(type: "INTEGER", nullable: true),
                    Reference = table.Column<int>(type: "INTEGER", nullable: true),
                    Reference2 = table.Column<int>(type: "INTEGER", nullable: true),
                    Reference3 = table.Column<string>(type: "TEXT", nullable: true),
                    AttributeValues = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Metrics", x => x.Id);
                });

            // Notes is keyed by the text UniqueId, not by Id. Id is an ordinary non-null INTEGER
            // with no Autoincrement annotation and no uniqueness, so SQLite neither generates it
            // nor rejects duplicates. Created and Modified are both non-null DateTime stored as
            // TEXT.
            migrationBuilder.CreateTable(
                name: "Notes",
                columns: table => new
                {
                    UniqueId = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Content = table.Column<string>(type: "TEXT", nullable: true),
                    PackageId = table.Column<int>(type: "INTEGER", nullable: false),
                    GuideId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Modified = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Notes", x => x.UniqueId);
                });

            migrationBuilder.CreateTable(
                name: "PracticeAreas",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PracticeAreas", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Professions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Professions", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ProfileTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProfileTypes", x => x.Id);
                });

            // Each row has its own auto-incremented Id. TappedRowId is a non-null integer and
            // TappedRowUniqueId is nullable TEXT, and neither is tied to PackageRows by a foreign
            // key. DateTime is non-null and stored as TEXT. UserProfileGuid is nullable TEXT.
            migrationBuilder.CreateTable(
                name: "SearchResults",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SearchTerm = table.Column<string>(type: "TEXT", nullable: true),
                    TappedRowId = table.Column<int>(type: "INTEGER", nullable: false),
                    TappedRowUniqueId = table.Column<string>(type: "TEXT", nullable: true),
                    TappedRowTitle = table.Column<string>(type: "TEXT", nullable: true),
                    DateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UserProfileGuid = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SearchResults", x => x.Id);
                });

            // Packages is created after ActiveSites and AppSites because its foreign keys name
            // those tables as principals. Its many flags, such as IsSecureGuide, IsDownloaded and
            // IsUnlocked, are non-null bools stored as INTEGER, and LastPublished is a non-null
            // DateTime kept as TEXT.
            migrationBuilder.CreateTable(
                name: "Packages",
                columns: table => new
                {
                    PackageId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GuideId = table.Column<int>(type: "INTEGER", nullable: false),
                    SectorName = table.Column<string>(type: "TEXT", nullable: true),
                    OrganisationShortCode = table.Column<string>(type: "TEXT", nullable: true),
                    GuideCode = table.Column<string>(type: "TEXT", nullable: true),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    LastPublished = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsSecureGuide = table.Column<bool>(type: "INTEGER", nullable: false),
                    AppNameEnum = table.Column<int>(type: "INTEGER", nullable: false),
                    Calculators = table.Column<string>(type: "TEXT", nullable: true),
                    HasDrugList = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasCalculators = table.Column<bool>(type: "INTEGER", nullable: false),
                    Disclaimer = table.Column<string>(type: "TEXT", nullable: true),
                    AppSiteId = table.Column<int>(type: "INTEGER", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDownloaded = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCurrentGuide = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDisclaimerAccepted = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsUnlocked = table.Column<bool>(type: "INTEGER", nullable: false),
                    ActiveSiteModelId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // The key here is PackageId, not Id, and it is the column that
                    // PackageRows.PackageId references.
                    table.PrimaryKey("PK_Packages", x => x.PackageId);
                    // ActiveSiteModelId and AppSiteId are nullable, so a package may belong to no
                    // site. Neither key sets an onDelete action, so nothing cascades as it does
                    // for PackageRows: removing a referenced site does not remove its packages.
                    table.ForeignKey(
                        name: "FK_Packages_ActiveSites_ActiveSiteModelId",
                        column: x => x.ActiveSiteModelId,
                        principalTable: "ActiveSites",
                        principalColumn: "Id");
                    // This key works like the ActiveSites one: AppSiteId may be null, and deletes
                    // do not cascade.
                    table.ForeignKey(
                        name: "FK_Packages_AppSites_AppSiteId",
                        column: x => x.AppSiteId,
                        principalTable: "AppSites",
                        principalColumn: "Id");
                });

            // PackageRows is created last because its foreign key needs Packages to exist.
            // ParentId is a nullable integer with no foreign key, so the database does not check
            // that it names another row. Order and Level are non-null integers.
            migrationBuilder.CreateTable(
                name: "PackageRows",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParentId = table.Column<int>(type: "INTEGER", nullable: true),
                    HasChildren = table.Column<bool>(type: "INTEGER", nullable: false),
                    UniqueId = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    ContentHtml = table.Column<string>(type: "TEXT", nullable: true),
                    IconPath = table.Column<string>(type: "TEXT", nullable: true),
                    IsOpen = table.Column<bool>(type: "INTEGER", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    Level = table.Column<int>(type: "INTEGER", nullable: false),
                    IsDrug = table.Column<bool>(type: "INTEGER", nullable: false),
                    OrganisationShortCode = table.Column<string>(type: "TEXT", nullable: true),
                    PackageId = table.Column<int>(type: "INTEGER", nullable: false),
                    GuideId = table.Column<int>(type: "INTEGER", nullable: false),
                    TitleCss = table.Column<string>(type: "TEXT", nullable: true),
                    IsMedicalDevice = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PackageRows", x => x.Id);
                    // PackageId is non-null, so each row needs an existing Packages.PackageId when
                    // SQLite enforces foreign keys. With Cascade, deleting a package also deletes
                    // every PackageRows row that carries its PackageId.
                    table.ForeignKey(
                        name: "FK_PackageRows_Packages_PackageId",
                        column: x => x.PackageId,
                        principalTable: "Packages",
                        principalColumn: "PackageId",
                        onDelete: ReferentialAction.Cascade);
                });

            // These three indexes cover the foreign key columns, so looking up a package's rows or
            // a site's packages does not scan the whole table. They are created only after all the
            // tables they name exist.
            migrationBuilder.CreateIndex(
                name: "IX_PackageRows_PackageId",
                table: "PackageRows",
                column: "PackageId");

            migrationBuilder.CreateIndex(
                name: "IX_Packages_ActiveSiteModelId",
                table: "Packages",
                column: "ActiveSiteModelId");

            migrationBuilder.CreateIndex(
                name: "IX_Packages_AppSiteId",
                table: "Packages",
                column: "AppSiteId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops every table that Up created, so running it loses all stored rows. The
            // tables without foreign keys go first, and their order among themselves does not
            // matter.
            migrationBuilder.DropTable(
                name: "AgeRanges");

            migrationBuilder.DropTable(
                name: "Bookmarks");

            migrationBuilder.DropTable(
                name: "Calculators");

            migrationBuilder.DropTable(
                name: "Categories");

            migrationBuilder.DropTable(
                name: "CategoryServiceTypes");

            migrationBuilder.DropTable(
                name: "CategorySpecialities");

            migrationBuilder.DropTable(
                name: "Delegations");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "FileDownloads");

            migrationBuilder.DropTable(
                name: "Genders");

            migrationBuilder.DropTable(
                name: "Grades");

            migrationBuilder.DropTable(
                name: "Institutiona");

            migrationBuilder.DropTable(
                name: "LevelsOfCare");

            migrationBuilder.DropTable(
                name: "Metrics");

            migrationBuilder.DropTable(
                name: "Notes");

            // PackageRows has to be dropped before Packages, because its foreign key references
            // Packages.
            migrationBuilder.DropTable(
                name: "PackageRows");

            migrationBuilder.DropTable(
                name: "PracticeAreas");

            migrationBuilder.DropTable(
                name: "Professions");

            migrationBuilder.DropTable(
                name: "ProfileTypes");

            migrationBuilder.DropTable(
                name: "SearchResults");

            // Packages is dropped after PackageRows and before the two site tables that its
            // foreign keys reference.
            migrationBuilder.DropTable(
                name: "Packages");

            // ActiveSites and AppSites are the principals of the Packages foreign keys, so they
            // are dropped last, once nothing refers to them.
            migrationBuilder.DropTable(
                name: "ActiveSites");

            migrationBuilder.DropTable(
                name: "AppSites");
        }
    }
}
