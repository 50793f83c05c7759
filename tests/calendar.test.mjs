import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('calendar: the week of the seeded events shows them', async () => {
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
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
