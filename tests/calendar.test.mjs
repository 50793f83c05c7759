import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('calendar: the week of the seeded events shows them, and a seeded event opens in the editor with its attendees, description and time zone', async () => {
  const app = await start();
  const { page } = app;
  try {
    // The seeded events are on 17 and 18 Dec 2026: the browser's clock is set to that week.
    await page.clock.setFixedTime(new Date('2026-12-16T09:00:00Z'));
    await openSignedIn(app, 'admin', 'admin-password');

    await page.goto(app.url + '#/calendar');
    const event = page.locator('.fc-event', { hasText: 'Atlas kick-off' });
    await event.first().waitFor({ timeout: 30000 });
    assert.match(await event.first().innerText(), /10:00 - 11:00/);
    assert.ok(await page.locator('.fc-event', { hasText: 'Parser review' }).count() > 0);
    // A seeded event's editor shows its attendees, users among them, and its time zone.
    await event.first().click();
    await page.locator('.tss-modal-header-commands button:has(.fi-rr-calendar)').click();
    for (const name of ['Jane Doe', 'Ada Admin'])
      await page.locator('.tss-modal .contacts-picker-contact', { hasText: name }).waitFor({ timeout: 15000 });
    await page.frameLocator('.tss-modal iframe.squire-editor').first().getByText('Kick-off with Northwind Traders.').waitFor({ timeout: 15000 });
    await page.locator('.tss-modal button:has(.fi-rr-map-marker)').click();
    await page.locator('.tss-modal .tss-dropdown', { hasText: 'Coordinated Universal Time' }).first().waitFor({ timeout: 15000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('calendar: events created on the grid are edited and deleted from their preview', async () => {
  const app = await start();
  const { page } = app;
  try {
    // The edit's refetch comes over the page's socket, opened by a one-second timer after sign-in; the fixed
    // time fakes the page's timers, which then run late (seconds), so the edit waits until the socket is there.
    const socket = page.waitForEvent('websocket', { predicate: ws => ws.url().includes('/api/ws'), timeout: 60000 });
    await page.clock.setFixedTime(new Date('2026-12-16T09:00:00Z'));
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/calendar');
    // The calendar on screen (a page being replaced can stay in the DOM for a moment, hidden).
    const cal = page.locator('.app-content.is-shown');
    await cal.locator('.fc-event', { hasText: 'Atlas kick-off' }).first().waitFor({ timeout: 30000 });

    // Dragging over 09:00-10:00 of a day opens the editor for a new event.
    async function create(date, name, attendees = []) {
      const col = await cal.locator(`.fc-timegrid-col[data-date="${date}"]`).boundingBox();
      const from = await cal.locator('.fc-timegrid-slot-lane[data-time="09:00:00"]').boundingBox();
      const to = await cal.locator('.fc-timegrid-slot-lane[data-time="10:00:00"]').boundingBox();
      const x = col.x + col.width / 2;
      await page.mouse.move(x, from.y + 3);
      await page.mouse.down();
      await page.mouse.move(x, to.y - 3, { steps: 5 });
      await page.mouse.up();
      await page.getByPlaceholder('Enter an event title...').fill(name);
      for (const who of attendees) {
        await page.locator('.tss-modal .embedded-contact-picker input').first().pressSequentially(who.split(' ')[0].toLowerCase());
        await page.locator('.rendered-search-result', { hasText: who }).first().waitFor({ timeout: 20000 });
        await page.keyboard.press('Enter');
        await page.locator('.tss-modal .contacts-picker-contact', { hasText: who }).waitFor({ timeout: 15000 });
      }
      await page.getByText('Create Event', { exact: true }).click();
      await cal.locator('.fc-event', { hasText: name }).first().waitFor({ timeout: 15000 });
    }
    await create('2026-12-15', 'Budget sync', ['Ada Admin', 'Uma User']);
    await create('2026-12-16', 'Vendor call');

    // Edit from the preview: rename and send the update.
    await socket;
    await cal.locator('.fc-event', { hasText: 'Budget sync' }).first().click();
    // The attendees picked have not answered yet.
    await page.locator('.tss-modal').getByText('Uma User').waitFor({ timeout: 15000 });
    assert.match(await page.locator('.tss-modal').innerText(), /Not Answered\s+Ada Admin\s+Required\s+Uma User/);
    await page.locator('.tss-modal-header-commands button:has(.fi-rr-calendar)').click();
    const title = page.locator('.tss-modal input').first();
    await page.getByText('Send Update', { exact: true }).waitFor();
    assert.equal(await title.inputValue(), 'Budget sync');
    await title.fill('Budget review');
    await page.getByText('Send Update', { exact: true }).click();
    await cal.locator('.fc-event', { hasText: 'Budget review' }).first().waitFor({ timeout: 15000 });

    // Delete from the preview: the trash command, then "Delete event".
    await cal.locator('.fc-event', { hasText: 'Vendor call' }).first().click();
    await page.locator('.tss-modal-header-commands button:has(.fi-rr-trash)').click();
    await page.getByText('Delete event', { exact: true }).last().click();
    await cal.locator('.fc-event', { hasText: 'Vendor call' }).first().waitFor({ state: 'detached', timeout: 15000 });
    assert.equal(await cal.locator('.fc-event', { hasText: 'Budget sync' }).count(), 0);
    assert.ok(await cal.locator('.fc-event', { hasText: 'Budget review' }).count() > 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('calendar: in Berlin time, a new event keeps its editor open on a click outside once titled, is saved at the hours dragged, and Daily then Custom offers the days to repeat on and keeps nothing of a cancelled change', async () => {
  const app = await start();
  const { page } = app;
  try {
    // The page's time zone is Berlin (UTC+1 in December), set before the app loads.
    const cdp = await page.context().newCDPSession(page);
    await cdp.send('Emulation.setTimezoneOverride', { timezoneId: 'Europe/Berlin' });
    await page.clock.setFixedTime(new Date('2026-12-16T09:00:00Z'));
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/calendar');
    const cal = page.locator('.app-content.is-shown');
    await cal.locator('.fc-event', { hasText: 'Atlas kick-off' }).first().waitFor({ timeout: 30000 });

    // Drag over 09:00-10:00 of 15 Dec and type a title: a click outside the editor then leaves it open.
    const col = await cal.locator('.fc-timegrid-col[data-date="2026-12-15"]').boundingBox();
    const from = await cal.locator('.fc-timegrid-slot-lane[data-time="09:00:00"]').boundingBox();
    const to = await cal.locator('.fc-timegrid-slot-lane[data-time="10:00:00"]').boundingBox();
    await page.mouse.move(col.x + col.width / 2, from.y + 3);
    await page.mouse.down();
    await page.mouse.move(col.x + col.width / 2, to.y - 3, { steps: 5 });
    await page.mouse.up();
    const title = page.getByPlaceholder('Enter an event title...');
    await title.fill('Budget sync');
    await page.mouse.click(5, 5);
    assert.equal(await title.inputValue({ timeout: 1000 }), 'Budget sync');
    const times = page.locator('.tss-modal input[type=datetime-local]');
    await times.nth(1).waitFor({ timeout: 15000 });
    assert.deepEqual(await times.evaluateAll(es => es.map(e => e.value)), ['2026-12-15T09:00', '2026-12-15T10:00']);

    // Saved, the event is drawn and previewed at 09:00-10:00 Berlin time.
    await page.getByText('Create Event', { exact: true }).click();
    const event = cal.locator('.fc-event', { hasText: 'Budget sync' }).first();
    await event.waitFor({ timeout: 15000 });
    assert.match(await event.innerText(), /^0?9:00 - 10:00/);
    await event.click();
    await page.locator('.tss-modal', { hasText: 'When' }).waitFor({ timeout: 15000 });
    assert.match(await page.locator('.tss-modal').innerText(), /15 December 2026 09:00-10:00/);

    // In its editor, Daily then Custom: the custom recurrence shows the days to repeat on.
    await page.locator('.tss-modal-header-commands button:has(.fi-rr-calendar)').click();
    await page.locator('.tss-modal .tss-dropdown', { hasText: "Don't Repeat" }).click();
    await page.locator('.tss-dropdown-item', { hasText: 'Daily' }).click();
    await page.locator('.tss-modal .tss-dropdown', { hasText: 'Daily' }).click();
    await page.locator('.tss-dropdown-item', { hasText: 'Custom' }).click();
    const custom = page.locator('.tss-modal', { hasText: 'Custom recurrence' });
    await custom.getByText('Ends').waitFor({ timeout: 15000 });
    assert.ok(await custom.getByText('Repeat on').isVisible(), 'no "Repeat on" in the custom recurrence');
    // Every 3 days, then Cancel: the update sends the event daily, as picked before (the dialog's edits were kept).
    await custom.locator('.tss-dropdown', { hasText: /^1$/ }).click();
    await page.locator('.tss-dropdown-item', { hasText: /^3$/ }).click();
    await custom.getByText('Cancel', { exact: true }).click();
    const sent = page.waitForRequest(r => r.method() === 'PUT' && r.url().includes('/calendar/events/'));
    await page.getByText('Send Update', { exact: true }).click();
    const { Recurrence } = (await sent).postDataJSON().UpdatedEvent;
    assert.deepEqual([Recurrence.PatternType, Recurrence.RepeatInterval], ['Daily', 1]);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
