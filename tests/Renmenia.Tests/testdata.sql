-- Test accounts, loaded by .ci/run after the schema of src/Sql; demo@example.com is also the
-- demo account of the account API stand-in (stubs/AccountApi/data.json)
INSERT INTO subscriptions.user_info (email, password, status, plan_code, expires_at, cancelled) VALUES
    ('demo@example.com', 'demo123', 'active', 'RVPN-Y', '2035-01-01 00:00:00', 0),
    ('active@example.com', 'active-pass', 'active', 'RVPN-Y', '2099-01-01 12:00:00', 0),
    ('inactive@example.com', 'inactive-pass', 'inactive', 'RVPN-M', '2099-01-01 12:00:00', 0),
    ('expired@example.com', 'expired-pass', 'active', 'RVPN-6', '2001-01-01 12:00:00', 0),
    ('cancelled@example.com', 'cancelled-pass', 'active', 'RVPN-2Y', '2098-06-15 12:00:00', 1),
    ('change@example.com', 'old-pass', 'active', 'RVPN-M', '2099-01-01 12:00:00', 0);

INSERT INTO radius.radcheck (username, attribute, op, value) VALUES
    ('demo@example.com', 'Cleartext-Password', ':=', 'demo123'),
    ('change@example.com', 'Cleartext-Password', ':=', 'old-pass');
