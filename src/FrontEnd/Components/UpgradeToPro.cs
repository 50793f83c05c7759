/*
 * Shows the paid-plan upsell as a modal: first a pitch screen, then a two-step chooser (plan type,
 * then monthly or yearly billing) that opens checkout and then tells the user to continue in the
 * browser. ShowUpgradeModal starts the three price-plan requests, stores their tasks in static
 * fields and checks the current plan, so the chooser later awaits those same tasks instead of
 * fetching again. The chooser is built in one method whose local functions share observables for
 * the chosen plan type and billing period, plus a replaceable updatePrices delegate. The open
 * modal is kept in a static field so CloseModalIfAny can dismiss it, and hiding the modal clears
 * that field. FormatPrice, Discount and DiscountMonths turn prices given in hundredths of a
 * currency unit into display text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Schema;
using static Tesserae.UI;
using TNT;
using Tesserae;

namespace Mosaik.FrontEnd.Components
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
    public class UpgradeToPro
    {
        SidebarButton _container;

        public SidebarButton AsSidebarItem() => _container;

        /// <summary>
        /// The attribute makes H5 emit these values as their lowercase names, so the source put in
        /// the analytics payload is a readable string rather than a number.
        /// </summary>
        [Enum(Emit.StringNameLowerCase)]
        public enum Reason
        {
            SourceLimit,
            UpgradeButton,
            UpgradeTooltip,
            Preferences,
            NoResults,
            Onboarding,
            AISearch,
            SearcResults,
        }

        /// <summary>
        /// Holds the upsell modal while it is visible. It is set after Show and reset to null by
        /// the OnHide handler, so CloseModalIfAny does nothing when no modal is open.
        /// </summary>
        static Modal _subscribeModal;

        /// <summary>
        /// Started anew by every ShowUpgradeModal call and awaited later by LoadPlanTypes and
        /// SetPricePlan. Both chooser overloads are private and reached only from ShowUpgradeModal,
        /// which assigns these fields before building either.
        /// </summary>
        static Task<PricePlans> _taskGetPricePlansProfessional;
        static Task<PricePlans> _taskGetPricePlansPersonal;
        static Task<PricePlans> _taskGetPricePlansTeams;

        /// <param name="ignoreActiveLicenses">Another name for debugForce: the offer shows even to a user with an active plan.</param>
        /// <param name="redirectToOnboarding">Accepted; the modal never leads to the onboarding, so it changes nothing.</param>
        /// <param name="alert">Accepted; the modal itself is the only notice shown, so it changes nothing.</param>
        /// <param name="requestCheck">Accepted; the current plan is always checked first, so it changes nothing.</param>
        public static async Task ShowUpgradeModal(Reason source, bool showSelectPlanDirectly = false, bool debugForce = false,
            bool ignoreActiveLicenses = false, bool redirectToOnboarding = true, bool alert = true, bool requestCheck = true)
        {
            debugForce |= ignoreActiveLicenses;
            // Refreshes settings first because the feature flag tested below is read from
            // App.InterfaceSettings.
            await Mosaik.App.RefreshUISettings(true);

            // The three requests start before the current-plan call is awaited, so they run
            // alongside it; their tasks are stored here, not awaited.
            _taskGetPricePlansProfessional = API.Desktop.GetPricePlans(PriceType.Professional);
            _taskGetPricePlansPersonal = API.Desktop.GetPricePlans(PriceType.Personal);
            _taskGetPricePlansTeams = API.Desktop.GetPricePlans(PriceType.Teams);

            // Nothing here waits on them; the chooser awaits the stored tasks once it needs the
            // prices.
            _taskGetPricePlansProfessional.FireAndForget();
            _taskGetPricePlansPersonal.FireAndForget();
            _taskGetPricePlansTeams.FireAndForget();

            // The same subscription rule is checked again when the chooser's continue button is
            // clicked.
            var currentPlan = await API.Desktop.GetCurrentPlan();

            // The offer is skipped when the user has an active plan other than Weekly, or already
            // has file content extraction; an active Weekly plan still gets the offer. debugForce
            // bypasses both checks.
            if (!debugForce && (
               (currentPlan.Active && currentPlan.PlanType != PlanType.Weekly) ||
               App.InterfaceSettings.Features.FileContentExtraction))
            {

                PostOnboardingView.ShowSubscribedMessage();
                return;
            }

            // The event type is the same for every source; the reason travels only in the payload.
            Analytics.Track(Analytics.EventType.UpsellSourceLimitModalShown, new
            {
                source = source
            });

            // Hides any upsell modal that is already open so two are never stacked; that modal's
            // OnHide clears the static field before the new modal is stored.
            CloseModalIfAny();

            var tcs = new TaskCompletionSource<bool>();

            // A fixed 600 by 580 dialog with no header or footer that closes on an outside click.
            // The chooser later resizes this same modal as the user moves between steps.
            var md = Modal()
                     .Dark()
                     .LightDismiss()
                     .NoContentPadding()
                     .NoHeader()
                     .NoFooter()
                     .W(600)
                     .H(580)
                     .Class("price-modal");

            // Kept in a variable because Continue fades it out and the chooser's back action puts
            // it back into the modal.
            var leftSide = VStack().WS().P(32);

            // The empty Raw element with Grow(1) takes the free height, which pushes the guarantee
            // note and both buttons to the bottom. Continue switches to the chooser through the
            // fading overload; Not now only hides the modal, and that runs the OnHide cleanup.
            leftSide.Children
            (
                TextBlock("Get Curiosity Pro".t()).Large().SemiBold(),
                TextBlock("More apps. Better searches. Access to GPT-4. Unlock your productivity today.".t()).Wrap()
                    .PT(16)
                    .PB(32),
                TextBlock("Here's what you get with Curiosity Pro")
                    .SemiBold()
                    .PB(32),
                HStack().PB(16).WS().AlignItems(ItemAlign.Start).Children
                    (
                        Icon(UIcons.Check, UIconsWeight.Regular, TextSize.Small, "var(--tss-success-background-color)").W(16).H(16).Medium(),
                        TextBlock
                            ("Connect <b>as many apps as you want</b> and get access to <b>unlimited pro integrations</b> like Sharepoint, Outlook Archives and more".t(), true)
                        .Wrap()
                        .W(10)
                        .Grow(1)
                        .PL(16)
                    ),
                HStack().PB(16).WS().AlignItems(ItemAlign.Start).Children
                    (
                        Icon(UIcons.Check, UIconsWeight.Regular, TextSize.Small, "var(--tss-success-background-color)").W(16).H(16).Medium(),
                        TextBlock
                            ("Search deep <b>in the content</b> of files, documents and attachments, including <b>images</b>, <b>zip files</b> and <b>scanned PDFs</b>".t(), true)
                        .Wrap()
                        .W(10)
                        .Grow(1)
                        .PL(16)
                    ),
                HStack().WS().AlignItems(ItemAlign.Start).Children
                    (
                        Icon(UIcons.Check, UIconsWeight.Regular, TextSize.Small, "var(--tss-success-background-color)").W(16).H(16).Medium(),
                        TextBlock
                            ("Get access to the <b>most powerful AI assistant</b>, powered by OpenAI's <b>GPT-4</b>".t(), true)
                        .Wrap()
                        .W(10)
                        .Grow(1)
                        .PL(16)
                    ),

                Raw().Grow(1),

                TextBlock("Cancel any time. 14-day money-back guarantee".t())
                .PB(16)
                .WS()
                .TextCenter(),

                Button("Continue 🚀".t())
                    .Wrap()
                    .Primary()
                    .WS()
                    .H(48)
                    .Medium()
                    .SemiBold()
                    .PB(8)
                    .TextCenter()
                    .OnClick(() => ShowSelectPriceType(leftSide, md).FireAndForget()),

                Button("Not now".t())
                    .Wrap()
                    .WS()
                    .H(48)
                    .PB(8)
                    .TextCenter()
                    .OnClick(() => md.Hide())
            );

            // With showSelectPlanDirectly the pitch is never shown, so the back arrow on the
            // chooser's first step hides the modal instead of returning to the pitch.
            if (showSelectPlanDirectly)
            {
                ShowSelectPriceType(() => md.Hide(), md);
            }
            else
            {
                md.Content(leftSide);
            }

            // Blurs the app behind the modal; the OnHide handler undoes this, so each way of
            // closing the modal also unblurs.
            App.Blur();

            md.Show();
            // Runs however the modal closes: Not now, an outside click, the close button or timer
            // on the final screen, or CloseModalIfAny.
            md.OnHide(_ =>
            {
                tcs.TrySetResult(true);
                App.Unblur();
                _subscribeModal = null;
            });

            _subscribeModal = md;
        }

        /// <summary>
        /// Fades the pitch out, waits 300 ms so the fade can play, then hands over to the chooser.
        /// The back action it passes restores the pitch and resets the width to 600, because the
        /// chooser sets its own widths.
        /// </summary>
        static async Task ShowSelectPriceType(IComponent previousLeftSide, Modal modal)
        {
            // Fade keeps the component in place, so the back action can show it again.
            previousLeftSide.Fade();

            await Task.Delay(300);

            ShowSelectPriceType
            (
                () =>
                    modal
                        .Content(previousLeftSide.Show())
                            .W(600),
                modal
            );
        }

        /// <summary>
        /// Adds CSS classes to the element that contains the component, such as a stack's item
        /// wrapper, rather than to the component's own element. This happens only once the
        /// component is mounted, because the parent does not exist before that. It returns the
        /// component so the call can be chained inside Children lists.
        /// </summary>
        static T AddClassToStackItemParent<T>(T component, params string[] className)
            where T : IComponent
        {
            component.WhenMounted(() => component.Render().parentElement.classList.add(className));

            return component;
        }

        /// <summary>
        /// Builds the plan chooser inside the given modal. selectedPriceType drives the steps: null
        /// shows the plan-type cards, and any value shows the billing cards for that type. Steps
        /// are switched by moving the price-type-line-collapse class between the two rows' parent
        /// elements. onBack runs when the back arrow is pressed on the first step.
        /// </summary>
        static void ShowSelectPriceType(Action onBack, Modal modal)
        {
            Analytics.Track(Analytics.EventType.UpsellPlanSelectionOpened);

            // Three type cards need the wider dialog; LoadPlanTypes narrows it to 600 whenever it
            // collapses a card.
            modal.W(800);

            var planTypesStackInner = HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.Start);
            // H(10) with Grow(1) lets the row take the leftover height, and the Raw spacers on
            // either side centre the cards vertically. pricesStack below uses the same layout.
            var planTypesStack = VStack().WS().H(10).Grow(1).Children
            (
                Raw().Grow(1),
                planTypesStackInner,
                Raw().Grow(1)
            );

            // Starts collapsed; only the Teams selection shows it, since only Teams uses a seat
            // count.
            var duePrice =
                TextBlock("")
                    .XSmall()
                    .Secondary()
                    .Collapse();

            var couponBtn = Button("I've a promotional code".t())
                .NoMinSize()
                .Tiny()
                .NoPadding();

            var promoCode = TextBox("")
                .W(225)
                .SetPlaceholder("Promotional Code".t())
                .TextCenter();

            // Read only for Teams (see GetQuantity). Anything may be typed here; only the plus and
            // minus buttons clamp the value.
            var quantityText = TextBox("1").TextCenter().W(60);
            // Holds the due-price formula for the billing card that is currently selected.
            // SetPricePlan assigns it, and each card click replaces it, so the seat buttons
            // recompute with the selected card's price.
            Action updatePrices = null;

            var quantityStack =
                HStack().WS().PT(12).PB(16).AlignItemsCenter().Children
                (
                    TextBlock("Seats".t()).XSmall().SemiBold(),
                    Raw().Grow(1),
                    Button("")
                        .SetIcon(UIcons.Minus)
                        .OnClick
                        (() =>
                        {
                            // Unparseable text resets to 1; otherwise the count drops by one but
                            // never below 1, so 3 becomes 2 and 1 stays 1.
                            quantityText.Text =
                                int.TryParse(quantityText.Text, out var q)
                                ? Math.Max(1, q - 1).ToString()
                                : "1";

                            updatePrices();
                        }),
                    quantityText,
                    Button("")
                    .SetIcon(UIcons.Plus)
                    .OnClick
                    (() =>
                    {
                        // Unparseable text is read as 1 and becomes 2; otherwise the count rises
                        // by one up to 999, so 998 becomes 999 and 999 stays 999.
                        quantityText.Text =
                            int.TryParse(quantityText.Text, out var q)
                            ? Math.Min(999, q + 1).ToString()
                            : "2";

                        updatePrices();
                    })
                );

            var dueStack =
                VStack().WS().Children
                (
                    quantityStack,

                    HStack().WS().Children
                    (
                        TextBlock("Due today".t()).Secondary().XSmall(),
                        Raw().Grow(1),
                        duePrice
                    ),

                    couponBtn.AlignEnd()
                );

            // The promo box is appended to dueStack only once, because the button collapses itself
            // on the first click. Until then promoCode keeps its empty text, and that is what
            // checkout receives.
            couponBtn.OnClick(() =>
            {
                couponBtn.Collapse();
                dueStack.Add(promoCode
                             .PT(8)
                             .AlignEnd());

                promoCode.Focus();
            });

            var pricesStackInner = HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.Start);
            var pricesStack = VStack().WS().H(10).Grow(1).Children
            (
                Raw().Grow(1),

                pricesStackInner,

                Raw().Grow(1),

                dueStack.PB(16)
            );

            // Both rows get price-type-line, and the prices row also starts collapsed, so plan
            // types show first. The classes are applied only when the stacks mount.
            AddClassToStackItemParent(planTypesStack, "price-type-line", "price-type-first");
            AddClassToStackItemParent(pricesStack, "price-type-line", "price-type-line-collapse");

            // null means no plan type has been picked yet, which is the first step.
            var selectedPriceType = new SettableObservable<PriceType?>(null);

            // Yearly is the default billing period, matching the yearly card that SetPricePlan
            // preselects.
            var isYearly = new SettableObservable<bool>(true);

            var newLeft = VStack();

            // Placeholder shown until LoadPlanTypes replaces the row's children with the three
            // cards.
            planTypesStackInner.Children
            (
                TextBlock("Just one moment...".t())
            );

            // Faded until a plan type is chosen; the selection observer shows it and the null path
            // fades it again, together with the terms text.
            Button nextBtn = Button("Continue".t()).Fade();

            Button planPersonal = Button("");
            Button planProfessionals = Button("");
            Button planTeams = Button("");

            TextBlock terms =
                TextBlock("<a class='tss-fontcolor-default' href='https://pricing-portal.example/privacy-policy'>Privacy Policy</a> and <a class='tss-fontcolor-default' href='https://pricing-portal.example/terms-of-service'>Terms of Service</a>".t(), true)
                    .WS()
                    .TextCenter()
                    .Tiny()
                    .PT(8)
                    .Fade();

            // Seats count only for Teams; every other type, and any unparseable text, gives 1. A
            // typed value such as 0 or 5000 passes through unchanged, because only the buttons
            // clamp the count.
            int GetQuantity()
            {
                int quantity = 1;

                if (selectedPriceType.Value == PriceType.Teams && int.TryParse(quantityText.Text, out var q))
                {
                    quantity = q;
                }

                return quantity;
            }

            // Runs after checkout has been opened. It shrinks the dialog, then fades the button
            // and the content with 300 ms pauses so each fade can finish, and finally swaps in a
            // short message with a close button.
            async Task ShowWhatYouGetScreen()
            {
                modal.W(400).H(400);
                nextBtn.Fade();

                await Task.Delay(300);

                newLeft.Fade();

                await Task.Delay(300);

                newLeft.Children
                (
                    Raw().Grow(1),
                    TextBlock("Continue on your browser".t()).SemiBold().Large().TextCenter().WS().PB(32),
                    Button("Close this window".t()).AlignCenter().Primary().OnClick(() => modal.Hide()),
                    Raw().Grow(1)
                );

                newLeft.Show();

                // 10000 ms: the modal hides itself ten seconds after the message appears, and its
                // OnHide cleanup still runs.
                window.setTimeout(_ => modal.Hide(), 10000);
            }

            // Moves to the second step by swapping which row carries the collapse class. It then
            // rebuilds the billing cards for the current type through SetPricePlan, started
            // without waiting.
            void ShowPrices()
            {
                modal.W(570);

                planTypesStack.Render().parentElement.classList.add("price-type-line-collapse");
                pricesStack.Render().parentElement.classList.remove("price-type-line-collapse");

                SetPricePlan().FireAndForget();
            }

            // Returns to the first step with the wide three-card width; the type cards built
            // earlier stay as they were.
            void ShowPlanTypes()
            {
                modal.W(800);

                planTypesStack.Render().parentElement.classList.remove("price-type-line-collapse");
                pricesStack.Render().parentElement.classList.add("price-type-line-collapse");
            }

            // Fills the first step once the cached requests finish. If the professional response
            // marks the user as a student, it selects Student directly: the selection observer
            // jumps to the billing step and the type cards are never built. Otherwise it awaits
            // personal and teams together and builds three cards, each showing the monthly list
            // price next to the monthly offer price.
            async Task LoadPlanTypes()
            {
                var professionalPlans = await _taskGetPricePlansProfessional;

                if (professionalPlans.IsStudent)
                {
                    selectedPriceType.Value = PriceType.Student;
                    return;
                }

                // Tesserae's WhenAll returns both results as a tuple in argument order.
                var (personalPlans, teamPlans) = await Tesserae.TaskExtensions.WhenAll(_taskGetPricePlansPersonal, _taskGetPricePlansTeams);

                planPersonal.TextLeft().ReplaceContent
                (
                    VStack().S().P(8).Children
                    (
                        AddClassToStackItemParent(TextBlock("Personal".t())
                            .SemiBold()
                            .Medium()
                            .PB(8), "price-type-title"),

                        AddClassToStackItemParent(TextBlock("Enjoy Curiosity Pro for personal use".t())
                            .Secondary()
                            .XSmall(), "price-type-subtitle"),

                        Raw().Grow(1),

                        AddClassToStackItemParent(HStack().AlignItemsCenter().AlignEnd(), "price-type-prices").Children
                        (
                            TextBlock(FormatPrice(personalPlans.Monthly, false, 1))
                                .SemiBold()
                                .Secondary()
                                .Class("price-before")
                                .PR(8)
                                .NoWrap(),

                            TextBlock(FormatPrice(personalPlans.MonthlyOffer, false, 1))
                                .SemiBold()
                                .Large()
                                .Primary()
                                .NoWrap()
                        )
                    )
                )
                .Class("price-card");

                planProfessionals.TextLeft().ReplaceContent
                (
                    VStack().S().P(8).Children
                    (
                        AddClassToStackItemParent(TextBlock("Professional".t())
                            .SemiBold()
                            .Medium()
                            .PB(8), "price-type-title"),

                        AddClassToStackItemParent(TextBlock("Unlock the full power of Curiosity for your work".t())
                            .Secondary()
                            .XSmall(), "price-type-subtitle"),

                        Raw().Grow(1),

                        AddClassToStackItemParent(HStack().AlignItemsCenter().AlignEnd(), "price-type-prices").Children
                        (
                            TextBlock(FormatPrice(professionalPlans.Monthly, false, 1))
                                .SemiBold()
                                .Secondary()
                                .Class("price-before")
                                .PR(8)
                                .NoWrap(),

                            TextBlock(FormatPrice(professionalPlans.MonthlyOffer, false, 1))
                                .SemiBold()
                                .Large()
                                .Primary()
                                .NoWrap()
                        )
                    )
                )
                .Class("price-card");

                // The Teams card adds a per-seat suffix, because the due price multiplies this
                // amount by the seat count.
                planTeams.TextLeft().ReplaceContent
                (
                    VStack().S().P(8).Children
                    (
                        AddClassToStackItemParent(TextBlock("Teams".t())
                            .SemiBold()
                            .Medium()
                            .PB(8), "price-type-title"),

                        AddClassToStackItemParent(TextBlock("Level up the whole team".t())
                            .Secondary()
                            .XSmall(), "price-type-subtitle"),

                        Raw().Grow(1),

                        AddClassToStackItemParent(HStack().AlignItemsCenter().AlignEnd(), "price-type-prices").Children
                        (
                            TextBlock(FormatPrice(teamPlans.Monthly, false, 1))
                                .SemiBold()
                                .Secondary()
                                .Class("price-before")
                                .PR(8)
                                .NoWrap(),

                            TextBlock(FormatPrice(teamPlans.MonthlyOffer, false, 1))
                                .SemiBold()
                                .Large()
                                .Primary()
                                .NoWrap(),

                            TextBlock("/seat".t())
                                .SemiBold()
                                .Tiny()
                                .PL(4)
                                .NoWrap()
                        )
                    )
                )
                .Class("price-card");

                // Clicks only set the observable; the observer below handles highlighting, and the
                // outer observer handles panels, sizing and analytics.
                planPersonal.OnClick(() =>
                {
                    selectedPriceType.Value = PriceType.Personal;
                });

                planProfessionals.OnClick(() =>
                {
                    selectedPriceType.Value = PriceType.Professional;
                });

                planTeams.OnClick(() =>
                {
                    selectedPriceType.Value = PriceType.Teams;
                });

                // A card the server marks hidden is collapsed unless it is already selected, and
                // the dialog narrows to 600 because fewer cards remain.
                if (personalPlans.IsHidden && selectedPriceType.Value != PriceType.Personal)
                {
                    planPersonal.Collapse();
                    modal.W(600);
                }

                if (professionalPlans.IsHidden && selectedPriceType.Value != PriceType.Professional)
                {
                    planProfessionals.Collapse();
                    modal.W(600);
                }

                if (teamPlans.IsHidden && selectedPriceType.Value != PriceType.Teams)
                {
                    planTeams.Collapse();
                    modal.W(600);
                }

                // Keeps one card highlighted for Personal, Professional or Teams. A null or
                // Student value matches no case here; on null, the outer observer clears all
                // highlights.
                selectedPriceType
                    .Observe(pt =>
                    {
                        switch (pt)
                        {
                            case PriceType.Personal:
                                {
                                    planPersonal
                                        .Class("price-card-selected");

                                    planProfessionals
                                        .RemoveClass("price-card-selected");

                                    planTeams
                                        .RemoveClass("price-card-selected");
                                }
                                break;

                            case PriceType.Professional:
                                {
                                    planPersonal
                                        .RemoveClass("price-card-selected");

                                    planProfessionals
                                        .Class("price-card-selected");

                                    planTeams
                                        .RemoveClass("price-card-selected");
                                }
                                break;

                            case PriceType.Teams:
                                {
                                    planPersonal
                                        .RemoveClass("price-card-selected");

                                    planProfessionals
                                        .RemoveClass("price-card-selected");

                                    planTeams
                                        .Class("price-card-selected");
                                }

                                break;
                        }
                    });

                planTypesStackInner.Children(planPersonal, planProfessionals, planTeams);
            }

            // Builds the billing cards for the selected type. The three card types reuse the tasks
            // started in ShowUpgradeModal, and any other value, such as Student, starts a new
            // request. It needs a non-null selection, which holds because ShowPrices runs only on
            // a non-null change.
            async Task SetPricePlan()
            {
                Task<PricePlans> taskGetPricePlans;

                switch (selectedPriceType.Value.Value)
                {
                    case PriceType.Professional:

                        taskGetPricePlans = _taskGetPricePlansProfessional;

                        break;

                    case PriceType.Personal:

                        taskGetPricePlans = _taskGetPricePlansPersonal;

                        break;

                    case PriceType.Teams:

                        taskGetPricePlans = _taskGetPricePlansTeams;

                        break;

                    default:

                        taskGetPricePlans = API.Desktop.GetPricePlans(selectedPriceType.Value.Value);

                        break;
                }

                var pricePlans = await taskGetPricePlans;

                // Student pricing is yearly only: one wide, preselected card shows the percentage
                // saved from the list yearly price, and the due text is set once for a single
                // seat.
                if (pricePlans.IsStudent)
                {
                    var planStudent = Button("").TextLeft().ReplaceContent
                    (
                        VStack().S().P(8).Children
                        (
                            HStack().AlignItemsCenter().JustifyContent(ItemJustify.Start).PB(8).Children
                            (
                                TextBlock("Curiosity for Students".t())
                                    .SemiBold()
                                    .Medium(),

                                TextBlock(Discount(pricePlans.Yearly.Price, pricePlans.YearlyOffer.Price))
                                    .Primary()
                                    .PL(8)
                                    .SemiBold()
                            ),

                            TextBlock("Unlimited sources, file contents and more".t())
                                .Secondary()
                                .XSmall(),

                            Raw().Grow(1),

                            HStack().AlignItemsCenter().AlignEnd().Children
                            (
                                TextBlock(FormatPrice(pricePlans.Yearly, false, 1))
                                    .SemiBold()
                                    .Secondary()
                                    .Class("price-before")
                                    .PR(8),

                                TextBlock(FormatPrice(pricePlans.YearlyOffer, false, 1))
                                    .SemiBold()
                                    .Large()
                                    .Primary(),

                                TextBlock("/year".t())
                                    .SemiBold()
                                    .Large()
                                    .Primary()
                            )
                        )
                    )
                    .Class("price-card")
                    .Class("price-card-double");

                    planStudent.Class("price-card-selected");

                    // Forces yearly, so checkout uses the yearly plan even if monthly was clicked
                    // earlier for another type.
                    isYearly.Value = true;

                    pricesStackInner.Children(planStudent);

                    pricesStackInner.JustifyContent(ItemJustify.Center);

                    duePrice.Text = FormatPrice(pricePlans.YearlyOffer, false, 1);
                }
                else if (pricePlans.IsOfferAvailable)
                {
                    // With an offer, both cards show the list price (styled price-before) beside
                    // the offer price, and the yearly badge counts free months from the offer
                    // prices. For example, a monthly offer of 1000 and a yearly offer of 10000
                    // give (12000 - 10000) / 1000 = 2 months free.
                    var planMonthly = Button("").TextLeft().ReplaceContent
                    (
                        VStack().S().P(8).Children
                        (
                            TextBlock("Monthly".t())
                                .SemiBold()
                                .Medium()
                                .PB(8),

                            TextBlock("Unlimited sources, file contents and more".t())
                                .Secondary()
                                .XSmall(),

                            Raw().Grow(1),

                            HStack().AlignItemsCenter().AlignEnd().Children
                            (
                                TextBlock(FormatPrice(pricePlans.Monthly, false, 1))
                                    .SemiBold()
                                    .Secondary()
                                    .Class("price-before")
                                    .PR(8),

                                TextBlock(FormatPrice(pricePlans.MonthlyOffer, false, 1))
                                    .SemiBold()
                                    .Large()
                                    .Primary()
                            )
                        )
                    )
                    .Class("price-card");

                    var planYearly = Button("").TextLeft().ReplaceContent
                    (
                        VStack().S().P(8).Children
                        (
                            HStack().AlignItemsCenter().JustifyContent(ItemJustify.Start).PB(8).Children
                            (
                                TextBlock("Yearly".t())
                                    .SemiBold()
                                    .Medium(),

                                TextBlock(DiscountMonths(pricePlans.MonthlyOffer.Price, pricePlans.YearlyOffer.Price))
                                    .Primary()
                                    .PL(8)
                                    .SemiBold()
                            ),

                            TextBlock("Unlimited sources, file contents and more".t())
                                .Secondary()
                                .XSmall(),

                            Raw().Grow(1),

                            HStack().AlignItemsCenter().AlignEnd().Children
                            (
                                TextBlock(FormatPrice(pricePlans.Yearly, false, 1))
                                    .SemiBold()
                                    .Secondary()
                                    .Class("price-before")
                                    .PR(8),

                                TextBlock(FormatPrice(pricePlans.YearlyOffer, false, 1))
                                    .SemiBold()
                                    .Large()
                                    .Primary()
                            )
                        )
                    )
                    .Class("price-card");

                    // Yearly starts selected, matching isYearly's default.
                    planYearly.Class("price-card-selected");

                    // Each click moves the highlight, records the period, and points updatePrices
                    // at the clicked card's offer price, so later seat changes use that price.
                    planMonthly.OnClick(() =>
                    {
                        planYearly.RemoveClass("price-card-selected");
                        planMonthly.Class("price-card-selected");
                        isYearly.Value = false;
                        updatePrices = () => duePrice.Text = FormatPrice(pricePlans.MonthlyOffer, false, GetQuantity());
                        updatePrices();
                    });

                    planYearly.OnClick(() =>
                    {
                        planMonthly.RemoveClass("price-card-selected");
                        planYearly.Class("price-card-selected");
                        isYearly.Value = true;
                        updatePrices = () => duePrice.Text = FormatPrice(pricePlans.YearlyOffer, false, GetQuantity());
                        updatePrices();
                    });

                    // Sets the first due text from the preselected yearly card. For example, a
                    // yearly offer of 12000 in EUR with 3 Teams seats gives 3 * 12000 / 100 and
                    // shows € 360.00.
                    updatePrices = () =>
                    {
                        duePrice.Text = FormatPrice(pricePlans.YearlyOffer, false, GetQuantity());
                    };
                    updatePrices();

                    // The continue button's label follows the billing period.
                    isYearly
                        .Observe(v => nextBtn.SetText(v ? "Continue with Yearly".t() : "Continue with Monthly".t()));

                    pricesStackInner.Children(planMonthly, planYearly);
                }
                else
                {
                    // Without an offer, the cards show only regular prices, and the badge and due
                    // price are computed from Monthly and Yearly instead of the offer fields.
                    var planMonthly = Button("").TextLeft().ReplaceContent
                    (
                        VStack().S().P(8).Children
                        (
                            TextBlock("Monthly".t())
                                .SemiBold()
                                .Medium()
                                .PB(8),

                            TextBlock("Unlimited sources, file contents and more".t())
                                .Secondary()
                                .XSmall(),

                            Raw().Grow(1),

                            HStack().AlignItemsCenter().AlignEnd().Children
                            (
                                TextBlock(FormatPrice(pricePlans.Monthly, false, 1))
                                    .SemiBold()
                                    .Large()
                                    .Primary()
                            )
                        )
                    )
                    .Class("price-card");

                    var planYearly = Button("").TextLeft().ReplaceContent
                    (
                        VStack().S().P(8).Children
                        (
                            HStack().AlignItemsCenter().JustifyContent(ItemJustify.Start).PB(8).Children
                            (
                                TextBlock("Yearly".t())
                                    .SemiBold()
                                    .Medium(),

                                TextBlock(DiscountMonths(pricePlans.Monthly.Price, pricePlans.Yearly.Price))
                                    .Primary()
                                    .PL(8)
                                    .SemiBold()
                            ),

                            TextBlock("Unlimited sources, file contents and more".t())
                                .Secondary()
                                .XSmall(),

                            Raw().Grow(1),

                            HStack().AlignItemsCenter().AlignEnd().Children
                            (
                                TextBlock(FormatPrice(pricePlans.Yearly, false, 1))
                                    .SemiBold()
                                    .Large()
                                    .Primary()
                            )
                        )
                    )
                    .Class("price-card");

                    planYearly.Class("price-card-selected");

                    // Handles clicks as in the offer branch, but updatePrices uses the regular
                    // monthly or yearly price.
                    planMonthly.OnClick(() =>
                    {
                        planYearly.RemoveClass("price-card-selected");
                        planMonthly.Class("price-card-selected");
                        isYearly.Value = false;
                        updatePrices = () => duePrice.Text = FormatPrice(pricePlans.Monthly, false, GetQuantity());
                        updatePrices();
                    });

                    planYearly.OnClick(() =>
                    {
                        planMonthly.RemoveClass("price-card-selected");
                        planYearly.Class("price-card-selected");
                        isYearly.Value = true;
                        updatePrices = () => duePrice.Text = FormatPrice(pricePlans.Yearly, false, GetQuantity());
                        updatePrices();
                    });

                    updatePrices = () =>
                    {
                        duePrice.Text = FormatPrice(pricePlans.Yearly, false, GetQuantity());
                    };
                    updatePrices();

                    isYearly
                        .Observe(v => nextBtn.SetText(v ? "Continue with Yearly".t() : "Continue with Monthly".t()));

                    pricesStackInner.Children(planMonthly, planYearly);
                }
            }

            // Reacts only to later assignments, so the initial null does not run the null path. A
            // value shows the continue button and terms, sizes the dialog, shows or hides the seat
            // controls, tracks the choice and moves to the prices step. null clears the highlights
            // and returns to the type cards.
            selectedPriceType
                .ObserveFutureChanges
                (v =>
                {
                    if (v != null)
                    {
                        nextBtn.Show();
                        terms.Show();
                        switch (v)
                        {
                            // Single-seat types hide the seat selector and due price and use a
                            // dialog 600 high.
                            case PriceType.Student:

                                quantityStack.Collapse();
                                duePrice.Collapse();
                                modal.H(600);
                                Analytics.Track(Analytics.EventType.UpsellPlanSelectionStudent);

                                break;

                            case PriceType.Personal:

                                quantityStack.Collapse();
                                duePrice.Collapse();
                                modal.H(600);
                                Analytics.Track(Analytics.EventType.UpsellPlanSelectionPersonal);

                                break;

                            case PriceType.Professional:

                                quantityStack.Collapse();
                                duePrice.Collapse();
                                modal.H(600);
                                Analytics.Track(Analytics.EventType.UpsellPlanSelectionProfessional);

                                break;

                            // Only Teams shows the seat selector and due price, which needs the
                            // taller 640 dialog.
                            case PriceType.Teams:
                                {
                                    quantityStack.Show();
                                    duePrice.Show();
                                    modal.H(640);
                                    Analytics.Track(Analytics.EventType.UpsellPlanSelectionTeams);

                                    break;
                                }
                        }

                        ShowPrices();
                    }
                    else
                    {
                        planPersonal
                            .RemoveClass("price-card-selected");

                        planProfessionals
                            .RemoveClass("price-card-selected");

                        planTeams
                            .RemoveClass("price-card-selected");

                        nextBtn.Fade();
                        terms.Fade();

                        ShowPlanTypes();
                    }
                });

            // OnClickSpinWhile shows progress on the button while the async handler runs.
            nextBtn
                .SetIcon(UIcons.ArrowRight, "", TextSize.Small, UIconsWeight.Regular, true)
                .Primary()
                .WS()
                .H(48)
                .Medium()
                .SemiBold()
                .PB(8)
                .OnClickSpinWhile(async () =>
                {
                    // The seat count is read at click time, before the awaits, so edits made
                    // during them don't change what is sent.
                    var quantity = GetQuantity();

                    await App.RefreshUISettings(true);

                    // Checks the plan again just before checkout, using the same rule as
                    // ShowUpgradeModal but without debugForce. A user who became subscribed while
                    // the modal was open sees the subscribed message instead.
                    var currentPlan = await API.Desktop.GetCurrentPlan();

                    if ((currentPlan.Active && currentPlan.PlanType != PlanType.Weekly) ||
                        App.InterfaceSettings.Features.FileContentExtraction)
                    {
                        PostOnboardingView.ShowSubscribedMessage();
                        return;
                    }

                    // The billing period comes from isYearly, the type from selectedPriceType, the
                    // seats from GetQuantity, and the promo text as entered, which may be empty.
                    // The type is non-null here because the button is shown only after a type is
                    // selected.
                    await API.Desktop.OpenCheckout
                    (
                        isYearly.Value ? PlanType.Yearly : PlanType.Monthly,
                        selectedPriceType.Value.Value,
                        quantity,
                        promoCode.Text
                    );

                    await ShowWhatYouGetScreen();
                });

            // Started without waiting, so the chooser appears at once with the placeholder text.
            LoadPlanTypes().FireAndForget();

            newLeft
                .OverflowHidden()
                .P(32).WS().Children
                (
                    HStack()
                        .AlignItemsCenter()
                        .ML(-21)
                        .MT(-2)
                        .Children
                        (
                            Button("").SetIcon(UIcons.ArrowLeft)
                                .OnClick (() =>
                                {
                                    // On the billing step, the back arrow clears the selection,
                                    // and the observer returns to the type cards. On the first
                                    // step it leaves the chooser through onBack.
                                    if (selectedPriceType.Value != null)
                                        selectedPriceType.Value = null;
                                    else
                                        onBack();
                                }),

                            TextBlock("Choose your plan".t()).Large().SemiBold()
                        )
                        .PB(16),

                    planTypesStack,

                    HStack().PB(12).WS().AlignItemsCenter().Children
                    (
                        Icon(UIcons.Check, UIconsWeight.Regular, TextSize.Small, "var(--tss-success-background-color)"),
                        TextBlock("14-day money-back guarantee".t(), true).Wrap().W(10).Grow(1).PL(8)
                    ),

                    HStack().PB(12).WS().AlignItemsCenter().Children
                    (
                        Icon(UIcons.Check, UIconsWeight.Regular, TextSize.Small, "var(--tss-success-background-color)"),
                        TextBlock("Cancel anytime".t(), true).Wrap().W(10).Grow(1).PL(8)
                    ),

                    pricesStack,
                    nextBtn,
                    terms
                );

            // newLeft becomes the modal's content in place of the pitch or an earlier chooser; it
            // is added faded.
            modal.Content
            (
                newLeft
                    .Class("plans-selector")
                    .Fade()
            );

            // Shown only once its element is in the DOM, so the fade-in transition actually plays.
            DomObserver.WhenMounted(newLeft.Render(), () => newLeft.Show());
        }

        /// <summary>
        /// Lets other code in the assembly dismiss an open upsell modal; it does nothing when none
        /// is open.
        /// </summary>
        internal static void CloseModalIfAny()
        {
            _subscribeModal?.Hide();
        }

        /// <summary>
        /// Price is in hundredths of a unit: the code multiplies it by quantity, divides by 100 and
        /// formats it with two decimals after the currency. EUR, USD, GBP and BRL map to symbols in
        /// any letter case, and other codes are shown as given. For example, USD with 1299 and
        /// quantity 3 gives $ 38.97. With zero set, it shows the currency followed by 0.
        /// </summary>
        static string FormatPrice(PriceInformation price, bool zero = false, int quantity = 1)
        {
            var c = price.Currency;

            switch (c.ToUpper())
            {
                case "EUR": c = "€"; break;
                case "USD": c = "$"; break;
                case "GBP": c = "£"; break;
                case "BRL": c = "R$"; break;
            }

            return zero ? $"{c} 0" : $"{c} {quantity * price.Price / 100f:n2}";
        }

        /// <summary>
        /// Gives the percentage saved from the first price to the second, rounded to a whole number
        /// by the n0 format. For example, 10000 to 7500 gives 100 * (1 - 0.75) = 25% less.
        /// </summary>
        static string Discount(float from, float to)
        {
            var d = 100f * (1f - to / from);

            return $"{d:n0}% less".t();
        }

        /// <summary>
        /// Gives how many months of monthly billing the yearly price saves, rounded by Math.Round's
        /// default round-half-to-even rule. For example, 1000 monthly and 9500 yearly give 2.5,
        /// which rounds to 2 months free.
        /// </summary>
        static string DiscountMonths(float monthly, float yearly)
        {
            var months = Math.Round(((monthly * 12f) - yearly) / monthly);

            return $"{months:n0} months free".t();
        }
    }
}
